/*
 * Runs theme switching against the live application shared by the "app" collection. It checks
 * which resource dictionaries are merged at start and how a built-in theme or a custom swatch
 * rewrites the colour keys. It also checks that the choice is saved under the AppTheme preference
 * and read back by LoadSavedThemeChoice. Tests that change the theme set TelerikMain again in
 * finally, so later tests start from the light theme.
 */
using NorleRia.Converters;
using NorleRia.Resources.Templates;
using NorleRia.Services;
using Telerik.Maui.Controls;

namespace NorleRia.Tests;

[Collection("app")]
public class ThemingTests(AppHost app)
{
    /// <summary>
    /// Resolved from the shared host on each access; a missing registration becomes a null
    /// reference at first use.
    /// </summary>
    IThemeService Themes => (IThemeService)app.Host.Services.GetService(typeof(IThemeService))!;

    /// <summary>
    /// Returns the resource only when it is a Color. A missing key or a non-Color value, such as a
    /// brush, throws KeyNotFoundException naming the key.
    /// </summary>
    static Color ColorOf(string key) =>
        Application.Current!.Resources.TryGetValue(key, out var v) && v is Color c ? c : throw new KeyNotFoundException(key);

    [Fact]
    public void Start_merges_the_theme_dictionaries_and_the_pages_keys_resolve()
    {
        var merged = app.Run(() => Application.Current!.Resources.MergedDictionaries.ToList());

        Assert.Contains(merged, d => d is TelerikThemeResources);
        Assert.Contains(merged, d => d is TelerikControlTemplates);
        Assert.Equal(TelerikTheme.TelerikMain, TelerikThemeResources.AppTheme);
        // After start the global theme resources hold 43 merged dictionaries, the same count the
        // theory below expects for any non-default theme.
        Assert.Equal(43, TelerikThemeResources.Current.MergedDictionaries.Count);
        var resources = Application.Current!.Resources;
        // Each key is the assertion message, so a failure names the missing key.
        foreach (var key in new[] { "NessusDataGridStyle", "ComplianceChipTemplate", "SeverityToColorConverter",
                     "DataGridSearchEntryStyle", "RadPrimaryColor", "RadBorderBrush", "RadOnSurfaceColor",
                     "Severity_CAT_I_Color", "Gray400", "Gray500", "Primary", "Secondary", "StrokeDefault" })
            Assert.True(resources.TryGetValue(key, out _), key);


        // Markup as the pages write it (ReportsHardwareTab, DashboardAssetsTab) takes the app's keys.
        var (grid, label) = app.Run(() =>
        {
            // Parenting the loaded view to the first window's page puts it in the element tree,
            // which the label's DynamicResource needs to reach the application's colour.
            var view = new ContentView().LoadFromXaml(PageMarkup);
            view.Parent = Application.Current!.Windows[0].Page;
            return ((RadDataGrid)view.FindByName("grid"), (Label)view.FindByName("label"));
        });
        // Assert.Same requires the very instances from the application dictionary. The row
        // background style is not set in the markup, so it must arrive through resources.
        Assert.Same(resources["NessusDataGridStyle"], grid.Style);
        Assert.Same(resources["NessusRowBackgroundStyle"], grid.RowBackgroundStyle);
        // Building the group header content checks that the template can be instantiated, not only
        // that it is assigned.
        Assert.NotNull(grid.GroupHeaderTemplate.CreateContent());
        Assert.Equal(ColorOf("Severity_CAT_I_Color"), label.TextColor);
    }

    /// <summary>
    /// Uses the app's keys in three ways: a StaticResource style on the grid, a nested implicit
    /// style BasedOn an app style, and a DynamicResource colour on the label.
    /// </summary>
    const string PageMarkup = """
        <ContentView xmlns="http://schemas.microsoft.com/dotnet/2021/maui"
                     xmlns:x="http://schemas.microsoft.com/winfx/2009/xaml"
                     xmlns:telerik="http://schemas.telerik.com/2022/xaml/maui">
            <VerticalStackLayout>
                <Label x:Name="label" TextColor="{DynamicResource Severity_CAT_I_Color}" />
                <telerik:RadDataGrid x:Name="grid" Style="{StaticResource NessusDataGridStyle}">
                    <telerik:RadDataGrid.Resources>
                        <Style TargetType="telerik:RadEntry" BasedOn="{StaticResource DataGridSearchEntryStyle}" />
                    </telerik:RadDataGrid.Resources>
                </telerik:RadDataGrid>
            </VerticalStackLayout>
        </ContentView>
        """;

    [Fact]
    public void SetTheme_dark_rewrites_the_colour_keys_saves_the_choice_and_a_start_restores_it()
    {
        try
        {
            // The light surface colour is kept so the check below can show the dark theme changed
            // it.
            var lightSurface = app.Run(() => { Themes.SetTheme(TelerikTheme.TelerikMain); return ColorOf("RadAppSurfaceColor"); });
            var darkSwatch = ThemeService.GetBuiltInSwatch(TelerikTheme.TelerikPurpleDark);

            app.Run(() => { Themes.SetTheme(TelerikTheme.TelerikPurpleDark); return 0; });

            Assert.Equal(darkSwatch["RadAppSurfaceColor"], ColorOf("RadAppSurfaceColor"));
            Assert.NotEqual(lightSurface, ColorOf("RadAppSurfaceColor"));
            // The primary brush is checked to carry the primary colour, so brushes follow the
            // swapped colours.
            Assert.Equal(ColorOf("RadPrimaryColor"), ((SolidColorBrush)Application.Current!.Resources["RadPrimaryBrush"]).Color);
            Assert.Equal(Color.FromArgb("#B4B4B4"), ColorOf("RadSubtleColor"));
            // A dark theme also sets UserAppTheme to Dark and stores the theme's enum name under
            // AppTheme.
            Assert.Equal(AppTheme.Dark, Application.Current.UserAppTheme);
            Assert.Equal("TelerikPurpleDark", Preferences.Default.Get<string?>("AppTheme", null));

            // A start reads the saved choice back and applies it, as App does.
            app.Run(() => { Themes.SetTheme(TelerikTheme.TelerikMain); return 0; });
            // With TelerikMain saved, the read gives that theme and no swatch. The preference is
            // then written directly, as a dark choice left from an earlier run would be.
            var (saved, swatch) = ThemeService.LoadSavedThemeChoice();
            Assert.Equal(TelerikTheme.TelerikMain, saved);
            Preferences.Default.Set("AppTheme", "TelerikPurpleDark");
            (saved, swatch) = ThemeService.LoadSavedThemeChoice();
            app.Run(() => { Themes.SetTheme(saved!.Value); return 0; });

            // A built-in choice reads back with a null swatch id. Applying the read theme brings
            // back the dark surface colour.
            Assert.Null(swatch);
            Assert.Equal(TelerikTheme.TelerikPurpleDark, Themes.CurrentTheme);
            Assert.Equal(darkSwatch["RadAppSurfaceColor"], ColorOf("RadAppSurfaceColor"));
        }
        finally
        {
            app.Run(() => { Themes.SetTheme(TelerikTheme.TelerikMain); return 0; });
        }
    }

    [Fact]
    public void A_custom_swatch_applies_its_palette()
    {
        try
        {
            // The swatch definition supplies the expected colours through Dictionary and, through
            // BaseTheme, the built-in theme the service reports as current.
            var umbra = CustomSwatchManager.FindById("Umbra")!;
            app.Run(() => { Themes.SetCustomSwatch("Umbra"); return 0; });

            Assert.Equal(umbra.Dictionary["RadAppSurfaceColor"], ColorOf("RadAppSurfaceColor"));
            Assert.Equal(umbra.Dictionary["Severity_CAT_I_Color"], ColorOf("Severity_CAT_I_Color"));
            Assert.Equal("Umbra", Themes.ActiveCustomSwatchId);
            Assert.Equal(umbra.BaseTheme, Themes.CurrentTheme);
            // A custom swatch is saved with a Custom: prefix and reads back as a null theme plus
            // the swatch id.
            Assert.Equal("Custom:Umbra", Preferences.Default.Get<string?>("AppTheme", null));
            Assert.Equal((null, "Umbra"), ThemeService.LoadSavedThemeChoice());
        }
        finally
        {
            app.Run(() => { Themes.SetTheme(TelerikTheme.TelerikMain); return 0; });
        }
    }

    [Fact]
    public void SetThemeAsync_applies_the_theme_behind_a_busy_popup_it_closes_again()
    {
        try
        {
            var popupHost = app.Run(() =>
            {
                // The task is not awaited. WaitIdle below gives the busy popup time to open and
                // close before its state is read.
                _ = Themes.SetThemeAsync(TelerikTheme.TelerikOceanBlueDark);
                var page = Application.Current!.Windows[0].Page;
                // The popup is looked up on the page's content when the page is a ContentPage,
                // otherwise on the page itself.
                return (page as ContentPage)?.Content ?? (BindableObject)page!;
            });
            app.Host.WaitIdle(300);
            var popup = RadPopup.GetPopup(popupHost);

            Assert.NotNull(popup);
            // The popup exists but is closed: it was attached, then dismissed once the theme was
            // applied.
            Assert.False(popup!.IsOpen);
            Assert.Equal(TelerikTheme.TelerikOceanBlueDark, Themes.CurrentTheme);
            Assert.Equal(ThemeService.GetBuiltInSwatch(TelerikTheme.TelerikOceanBlueDark)["RadAppSurfaceColor"], ColorOf("RadAppSurfaceColor"));
        }
        finally
        {
            app.Run(() => { Themes.SetTheme(TelerikTheme.TelerikMain); return 0; });
        }
    }

    [Theory]
    [InlineData("TelerikOceanBlue", TelerikTheme.TelerikOceanBlue, null)]
    [InlineData("PlatformDark", TelerikTheme.TelerikMainDark, null)]
    [InlineData("Custom:Halo", null, "Halo")]
    [InlineData("NoSuchTheme", null, null)]
    [InlineData("", null, null)]
    public void The_saved_choice_is_read_back(string stored, TelerikTheme? theme, string? swatchId)
    {
        var before = Preferences.Default.Get<string?>("AppTheme", null);
        try
        {
            Preferences.Default.Set("AppTheme", stored);
            Assert.Equal((theme, swatchId), ThemeService.LoadSavedThemeChoice());
        }
        finally
        {
            // The earlier value is written back, null included, so the shared preference store is
            // left as found.
            Preferences.Default.Set("AppTheme", before);
        }
    }

    [Fact]
    public void An_unknown_custom_swatch_is_refused_before_anything_changes()
    {
        var before = Preferences.Default.Get<string?>("AppTheme", null);

        // The service must throw before saving anything, so the stored preference is unchanged.
        Assert.Throws<ArgumentException>(() => Themes.SetCustomSwatch("NoSuchSwatch"));
        Assert.Equal(before, Preferences.Default.Get<string?>("AppTheme", null));
    }

    [Theory]
    [InlineData(TelerikTheme.TelerikMain)]
    [InlineData(TelerikTheme.TelerikMainDark)]
    [InlineData(TelerikTheme.TelerikOceanBlue)]
    [InlineData(TelerikTheme.TelerikOceanBlueDark)]
    [InlineData(TelerikTheme.TelerikPurple)]
    [InlineData(TelerikTheme.TelerikPurpleDark)]
    [InlineData(TelerikTheme.TelerikTurquoiseDark)]
    public void Each_built_in_swatch_holds_the_keys_of_Turquoise(TelerikTheme theme)
    {
        var keys = app.Run(() => ThemeService.GetBuiltInSwatch(theme).Keys.OrderBy(k => k).ToList());
        var turquoise = app.Run(() => ThemeService.GetBuiltInSwatch(TelerikTheme.TelerikTurquoise).Keys.OrderBy(k => k).ToList());

        // Every built-in swatch must have exactly TelerikTurquoise's sorted key list; a key
        // missing or added fails.
        Assert.Equal(turquoise, keys);
        // Filtered colours are stored as colours, so ThemeService copies plain values.
        Assert.IsType<Color>(app.Run(() => ThemeService.GetBuiltInSwatch(theme)["RadPrimaryColorDarken4"]));
    }

    [Theory]
    [InlineData(TelerikTheme.Default, 0)]
    [InlineData(TelerikTheme.TelerikOceanBlueDark, 43)]
    [InlineData(TelerikTheme.PlatformLight, 43)]
    public void A_theme_merges_its_swatch_variables_and_style_sets(TelerikTheme theme, int count)
    {
        // A fresh TelerikThemeResources merges nothing for Default and 43 dictionaries for a named
        // or platform theme.
        var merged = app.Run(() => new TelerikThemeResources { Theme = theme }.MergedDictionaries.Count);

        Assert.Equal(count, merged);
    }

    [Theory]
    [InlineData("CAT I", null, "Severity_CAT_I_Color", 1f)]
    [InlineData("High", "bg", "Severity_CAT_I_Color", 0.15f)]
    [InlineData("CAT III", "border", "Severity_CAT_III_Color", 0.6f)]
    public void Severity_colours_follow_the_theme_keys(string severity, string? role, string key, float alpha)
    {
        // The parameter picks the role. Null gives the full theme colour, bg gives alpha 0.15 and
        // border 0.6. "High" maps to the same key as "CAT I".
        var color = app.Run(() => (Color)new SeverityToColorConverter().Convert(severity, typeof(Color), role, System.Globalization.CultureInfo.InvariantCulture)!);
        var themed = app.Run(() => ColorOf(key));

        Assert.Equal(themed.WithAlpha(alpha), color);
    }
}
