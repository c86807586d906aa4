/*
 * Builds the app-wide colors for Telerik MAUI controls by layering a built-in swatch, light or
 * dark framework constants and an optional overlay into Application.Current.Resources. It then
 * derives alpha variants, readability tokens, brushes and chart palettes from the result. SetTheme
 * and SetCustomSwatch normalize the choice, write the palette on the main thread, update the
 * static CurrentTheme and ActiveCustomSwatchId, and call Finish. Finish sets the app's light/dark
 * mode, re-runs visual states on open pages, repaints grid bands, saves the choice under one
 * preference key and raises ThemeChanged. The async variants wrap that work behind a modal busy
 * popup, and LoadSavedThemeChoice reads the saved choice back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.Compatibility.Chart;
using Telerik.Maui.Controls.DataGrid;
using VelriLio.Maui.DataGridKit.Banding;
using Telerik.Theming.Telerik.Swatches;

namespace NorleRia.Services
{
    public sealed partial class ThemeService : IThemeService
    {
        /// <summary>
        /// A single preference entry holds either a TelerikTheme name, such as "TelerikOceanBlue",
        /// or CustomPrefix followed by a custom swatch ID; Finish writes it and
        /// LoadSavedThemeChoice reads it.
        /// </summary>
        private const string ThemePreferenceKey = "AppTheme";
        /// <summary>
        /// Marks a stored preference as a custom swatch: "Custom:abc" reads back as the ID "abc",
        /// matched with ordinal comparison.
        /// </summary>
        private const string CustomPrefix = "Custom:";

        /// <summary>
        /// The four light swatches, listed in the same family order as DarkSwatchSet, so index i of
        /// both arrays names the same family.
        /// </summary>
        private static readonly TelerikTheme[] LightSwatchSet =
        {
            TelerikTheme.TelerikMain, TelerikTheme.TelerikOceanBlue,
            TelerikTheme.TelerikPurple, TelerikTheme.TelerikTurquoise,
        };

        private static readonly TelerikTheme[] DarkSwatchSet =
        {
            TelerikTheme.TelerikMainDark, TelerikTheme.TelerikOceanBlueDark,
            TelerikTheme.TelerikPurpleDark, TelerikTheme.TelerikTurquoiseDark,
        };

        /// <summary>
        /// Each light swatch is followed by its dark one; every member is also a key of
        /// BuiltInSwatches, so GetBuiltInSwatch returns non-null for each.
        /// </summary>
        private static readonly TelerikTheme[] AllSwatchSet =
        {
            TelerikTheme.TelerikMain, TelerikTheme.TelerikMainDark,
            TelerikTheme.TelerikOceanBlue, TelerikTheme.TelerikOceanBlueDark,
            TelerikTheme.TelerikPurple, TelerikTheme.TelerikPurpleDark,
            TelerikTheme.TelerikTurquoise, TelerikTheme.TelerikTurquoiseDark,
        };

        /// <summary>
        /// Read-only wrappers over the private arrays, which nothing in this class writes after
        /// initialization.
        /// </summary>
        public static ReadOnlyCollection<TelerikTheme> LightSwatches { get; } = Array.AsReadOnly(LightSwatchSet);

        public static ReadOnlyCollection<TelerikTheme> DarkSwatches { get; } = Array.AsReadOnly(DarkSwatchSet);

        public static ReadOnlyCollection<TelerikTheme> AllSwatches { get; } = Array.AsReadOnly(AllSwatchSet);

        // ---- Built-in swatch actuals -----------------------------------------
        // Each base swatch is created lazily on first use and then cached for the
        // process lifetime.
        private static readonly Dictionary<TelerikTheme, Lazy<ResourceDictionary>> BuiltInSwatches =
            new Dictionary<TelerikTheme, Lazy<ResourceDictionary>>
            {
                { TelerikTheme.TelerikMain,           new Lazy<ResourceDictionary>(() => new Main()) },
                { TelerikTheme.TelerikMainDark,       new Lazy<ResourceDictionary>(() => new MainDark()) },
                { TelerikTheme.TelerikOceanBlue,      new Lazy<ResourceDictionary>(() => new OceanBlue()) },
                { TelerikTheme.TelerikOceanBlueDark,  new Lazy<ResourceDictionary>(() => new OceanBlueDark()) },
                { TelerikTheme.TelerikPurple,         new Lazy<ResourceDictionary>(() => new Purple()) },
                { TelerikTheme.TelerikPurpleDark,     new Lazy<ResourceDictionary>(() => new PurpleDark()) },
                { TelerikTheme.TelerikTurquoise,      new Lazy<ResourceDictionary>(() => new Turquoise()) },
                { TelerikTheme.TelerikTurquoiseDark,  new Lazy<ResourceDictionary>(() => new TurquoiseDark()) },
            };

        // Keys written by the previous palette application.
        private static readonly HashSet<string> LastWrittenKeys = new HashSet<string>(StringComparer.Ordinal);

        // Matches `name_NN` keys: group 1 is the base key, group 2 the alpha percentage.
        private static readonly Regex AlphaVariantKey;

        // Framework constants written on top of the base swatch.
        private static readonly (string Key, Color Dark, Color Light)[] AppDomainDefaults;

        // Tokens that follow a source token when the overlay does not set them.
        private static readonly (string Key, string Source)[] ReadabilityTokenDefaults;

        // Hex-color fixes applied over each built-in base.
        private static readonly Dictionary<TelerikTheme, (string Key, string Hex)[]> BuiltInReadabilityFixes;

        /// <summary>
        /// Read and set only by EnsureStylesLoaded, which ApplyPalette calls from inside
        /// RunOnMainThread.
        /// </summary>
        private static bool _stylesLoaded;

        /// <summary>
        /// Builds a swatch on its first access and returns the cached one afterwards;
        /// PlatformLight, PlatformDark and any unmapped value yield null unless first passed
        /// through Normalize.
        /// </summary>
        public static ResourceDictionary GetBuiltInSwatch(TelerikTheme theme) =>
            BuiltInSwatches.TryGetValue(theme, out var sw) ? sw.Value : null;

        /// <summary>
        /// Builds a fresh dictionary of parsed Color values on each call; a theme without fixes
        /// yields null, which ApplyPalette treats as no overlay.
        /// </summary>
        private static ResourceDictionary BuiltInReadabilityOverlay(TelerikTheme theme)
        {
            if (!BuiltInReadabilityFixes.TryGetValue(theme, out var fixes)) return null;

            var overlay = new ResourceDictionary();
            foreach (var (key, hex) in fixes)
                overlay[key] = Color.FromArgb(hex);
            return overlay;
        }

        // ---- Active state ---------------------------------------------------

        // Base every resource is resolved against.
        public static TelerikTheme CurrentTheme { get; private set; } = TelerikTheme.TelerikMain;

        // Non-null while a custom swatch is applied.
        public static string ActiveCustomSwatchId { get; private set; }

        /// <summary>
        /// Raised last in Finish, carrying the normalized base theme even when a custom swatch was
        /// applied.
        /// </summary>
        public event EventHandler<ThemeChangedEventArgs> ThemeChanged;

        /// <summary>
        /// Explicit interface members forward to the static state, so every instance reports the
        /// same values.
        /// </summary>
        TelerikTheme IThemeService.CurrentTheme => CurrentTheme;
        string IThemeService.ActiveCustomSwatchId => ActiveCustomSwatchId;

        /// <summary>
        /// Only PlatformDark and the four dark Telerik swatches count as dark; every other value,
        /// PlatformLight included, gives false.
        /// </summary>
        public static bool IsDark(TelerikTheme theme) => theme switch
        {
            TelerikTheme.PlatformDark or TelerikTheme.TelerikMainDark
            or TelerikTheme.TelerikOceanBlueDark or TelerikTheme.TelerikPurpleDark
            or TelerikTheme.TelerikTurquoiseDark => true,
            _ => false,
        };

        /// <summary>
        /// True when the active palette uses dark surfaces — or is a mid-contrast custom
        /// swatch, which still wants the dark icon/artwork variants.
        /// </summary>
        public static bool ActiveThemePrefersDarkAssets
        {
            // An active custom ID that CustomSwatchManager no longer finds falls through to the
            // base theme's darkness.
            get
            {
                var activeId = ActiveCustomSwatchId;
                if (activeId != null)
                {
                    var info = CustomSwatchManager.FindById(activeId);
                    if (info != null)
                        return info.IsDark || info.IsMidContrast;
                }
                return IsDark(CurrentTheme);
            }
        }

        // ---- Preference persistence -----------------------------------------

        /// <summary>
        /// The user's last saved theme choice, or a custom swatch ID. Both are nullable;
        /// at most one is non-null.
        /// </summary>
        public static (TelerikTheme? Theme, string CustomSwatchId) LoadSavedThemeChoice()
        {
            string stored = Preferences.Default.Get<string>(ThemePreferenceKey, null);
            // A missing or empty value means no saved choice, returned as (null, null).
            if (string.IsNullOrEmpty(stored)) return (null, null);

            // For example, "Custom:ocean2" yields (null, "ocean2"); the ID is not checked here, so
            // SetCustomSwatch may still throw for it.
            if (stored.StartsWith(CustomPrefix, StringComparison.Ordinal))
                return (null, stored.Substring(CustomPrefix.Length));

            // "PlatformDark" parses and is normalized to TelerikMainDark; a name that does not
            // parse is treated as no saved choice.
            return Enum.TryParse<TelerikTheme>(stored, out var theme)
                ? (Normalize(theme), null)
                : (null, null);
        }

        // ---- Switching ------------------------------------------------------

        public void SetTheme(TelerikTheme theme)
        {
            // Normalizing before the closure keeps the palette, CurrentTheme, the event and the
            // saved preference on the same swatch, so PlatformLight is saved as "TelerikMain".
            theme = Normalize(theme);
            // Off the UI thread this only queues the work, so CurrentTheme still holds the old
            // value when SetTheme returns.
            RunOnMainThread(() =>
            {
                // A built-in theme gets its readability fixes as the overlay, so those keys count
                // as set for the alpha, readability and brush steps.
                ApplyPalette(theme, BuiltInReadabilityOverlay(theme));
                CurrentTheme = theme;
                // Clearing the custom ID makes ActiveThemePrefersDarkAssets use the built-in
                // theme's darkness.
                ActiveCustomSwatchId = null;
                Finish(theme, IsDark(theme), theme.ToString());
            });
        }

        /// <summary>
        /// ApplyWithBusyOverlayAsync calls the lambda on the main thread, so RunOnMainThread runs
        /// the work at once instead of queuing it.
        /// </summary>
        public Task SetThemeAsync(TelerikTheme theme) => ApplyWithBusyOverlayAsync(() => SetTheme(theme));

        public void SetCustomSwatch(string swatchId)
        {
            // The lookup happens before any UI work, so an unknown ID throws at once and leaves
            // the current palette untouched.
            var info = CustomSwatchManager.FindById(swatchId)
                ?? throw new ArgumentException($"Unknown custom swatch: {swatchId}");

            var baseTheme = Normalize(info.BaseTheme);
            RunOnMainThread(() =>
            {
                // The custom dictionary is the overlay, so its keys win over both the base swatch
                // and the framework constants.
                ApplyPalette(baseTheme, CustomSwatchManager.GetDictionary(info));
                CurrentTheme = baseTheme;
                ActiveCustomSwatchId = info.Id;
                // UserAppTheme follows the swatch's own IsDark rather than its base theme, and the
                // saved preference is the prefixed ID.
                Finish(baseTheme, info.IsDark, CustomPrefix + info.Id);
            });
        }

        public Task SetCustomSwatchAsync(string swatchId) => ApplyWithBusyOverlayAsync(() => SetCustomSwatch(swatchId));

        /// <summary>
        /// Runs the palette write behind a busy overlay: a popup hosted on the current page
        /// is opened and given a moment to paint before the palette is applied, and it is
        /// closed afterwards.
        /// </summary>
        private static async Task ApplyWithBusyOverlayAsync(Action applyTheme)
        {
            // Re-enters on the main thread and awaits that call, so the popup and the palette
            // write always run on the UI thread.
            if (!MainThread.IsMainThread)
            {
                await MainThread.InvokeOnMainThreadAsync(() => ApplyWithBusyOverlayAsync(applyTheme));
                return;
            }

            // Null when no page can host the popup; the palette is still applied, only without the
            // popup and the delay.
            var popup = TryOpenBusyPopup();
            try
            {
                // The await yields the UI thread so the popup can render before the synchronous
                // palette write holds that thread.
                if (popup != null)
                    await Task.Delay(80); // let the dimmer + spinner actually paint
                applyTheme();
            }
            finally
            {
                // Closing inside finally keeps the popup from staying open when applyTheme throws,
                // for example on an unknown custom swatch ID.
                if (popup != null)
                    popup.IsOpen = false;
            }
        }

        private static RadPopup TryOpenBusyPopup()
        {
            // Uses the Shell's current page when there is one, otherwise the first window's page.
            var page = Shell.Current?.CurrentPage ?? Application.Current?.Windows.FirstOrDefault()?.Page;
            // A ContentPage hosts the popup on its content; any other page, or a ContentPage
            // without content, hosts it on the page itself.
            var host = (page as ContentPage)?.Content ?? (VisualElement)page;
            if (host == null) return null;

            // Reads the resources as they stand before the new palette is written, so the card
            // wears the outgoing theme; a missing or non-Color value uses the fallback.
            Color Resolve(string key, Color fallback) =>
                Application.Current?.Resources.TryGetValue(key, out var value) == true && value is Color c ? c : fallback;

            var card = new RadBorder
            {
                CornerRadius = 8,
                Padding = new Thickness(28, 20),
                BorderThickness = 1,
                BorderColor = Resolve("RadBorderColor", Colors.Gray),
                BackgroundColor = Resolve("RadSurfaceColor", Colors.White),
                Content = new HorizontalStackLayout
                {
                    Spacing = 14,
                    Children =
                    {
                        new ActivityIndicator
                        {
                            IsRunning = true,
                            WidthRequest = 24,
                            HeightRequest = 24,
                            VerticalOptions = LayoutOptions.Center,
                            Color = Resolve("RadPrimaryColor", Colors.SteelBlue),
                        },
                        new Label
                        {
                            Text = "Applying theme…",
                            FontSize = 15,
                            VerticalOptions = LayoutOptions.Center,
                            TextColor = Resolve("RadOnSurfaceColor", Colors.Black),
                        },
                    },
                },
            };

            var popup = new RadPopup
            {
                Content = card,
                IsModal = true,
                Placement = PlacementMode.Center,
                OutsideBackgroundColor = Color.FromArgb("#66000000"),
                PlacementTarget = host,
            };
            RadPopup.SetPopup(host, popup);
            popup.IsOpen = true;
            return popup;
        }

        // ---- Application ----------------------------------------------------

        private static void ApplyPalette(TelerikTheme baseTheme, ResourceDictionary overlay)
        {
            // Without an Application there is nothing to write and the palette step is skipped,
            // though the caller still runs Finish.
            var app = Application.Current;
            if (app is null) return;

            // Runs once per process, before the first palette write.
            EnsureStylesLoaded();

            // written holds only the keys the overlay set; everKnown also gathers base, constant
            // and readability keys, so later steps can tell overlay values from defaults.
            var written = new HashSet<string>(StringComparer.Ordinal);
            var everKnown = new HashSet<string>(StringComparer.Ordinal);

            // 1. Base actuals as the bottom layer.
            WriteEntries(BuiltInSwatches[baseTheme].Value, app.Resources, everKnown);

            // 2. Framework constants, above the base so overlays can still win.
            var dark = IsDark(baseTheme);
            foreach (var (key, darkColor, lightColor) in AppDomainDefaults)
            {
                // Each constant takes its dark or light color from the base theme's darkness, not
                // from a custom swatch's IsDark.
                app.Resources[key] = dark ? darkColor : lightColor;
                everKnown.Add(key);
            }

            // 3. Overlay: built-in readability fixes or a custom swatch's entries.
            if (overlay != null)
            {
                WriteEntries(overlay, app.Resources, written);
                everKnown.UnionWith(written);
            }

            // 4. Alpha convention: known `name_NN` keys completed as name at NN%.
            foreach (var key in everKnown)
            {
                // An alpha variant that the overlay set itself is left alone, and a variant whose
                // base name the overlay did not set keeps its earlier value.
                var m = AlphaVariantKey.Match(key);
                if (!m.Success || written.Contains(key)) continue;
                var baseName = m.Groups[1].Value;
                // If the overlay sets Foo but not Foo_20, then Foo_20 becomes Foo's color with
                // alpha 20 / 100 = 0.2.
                if (written.Contains(baseName) && app.Resources.TryGetValue(baseName, out var c) && c is Color color)
                    app.Resources[key] = color.WithAlpha(int.Parse(m.Groups[2].Value) / 100f);
            }

            // 5. Readability tokens not set by the overlay follow their source token.
            foreach (var (key, source) in ReadabilityTokenDefaults)
            {
                // A token the overlay set explicitly keeps its own value.
                if (written.Contains(key)) continue;
                // The source is read after the overlay and alpha writes, so the token follows the
                // overlaid source; if the source is absent or not a Color, the token keeps its
                // previous value.
                if (app.Resources.TryGetValue(source, out var v) && v is Color color)
                    app.Resources[key] = color;
                everKnown.Add(key);
            }

            // 6. Every known brush is refreshed from its Color counterpart.
            foreach (var key in everKnown)
            {
                // Runs after every color step, so each Brush key is rebuilt from the final color:
                // for example, FooBrush becomes a new SolidColorBrush of FooColor.
                if (!key.EndsWith("Brush", StringComparison.Ordinal)) continue;
                // The range slice drops the "Brush" suffix; if the matching Color key is missing,
                // the brush keeps its old value.
                var colorKey = key[..^"Brush".Length] + "Color";
                if (app.Resources.TryGetValue(colorKey, out var v) && v is Color color)
                    app.Resources[key] = new SolidColorBrush(color);
            }

            // Rebuilt last so the chart palettes read the final colors and brushes.
            RebuildChartPalettes(app.Resources);

            // After these three steps LastWrittenKeys holds exactly the keys known in this pass.
            LastWrittenKeys.RemoveWhere(everKnown.Contains);
            LastWrittenKeys.Clear();
            LastWrittenKeys.UnionWith(everKnown);
        }

        // Builds a chart palette using each color for both fill and stroke.
        private static ChartPalette BuildPalette(params Color[] colors)
        {
            var palette = new ChartPalette();
            // Entries keep the order of the arguments.
            foreach (var c in colors)
                palette.Entries.Add(new PaletteEntry(c, c));
            return palette;
        }

        // Status and severity chart palettes follow the active swatch's colors.
        private static void RebuildChartPalettes(ResourceDictionary resources)
        {
            // Accepts a Color or a SolidColorBrush under the key; a missing key, any other value
            // type or a brush with a null color gives Gray, so the palettes always get every
            // entry.
            static Color Get(ResourceDictionary r, string key) =>
                r.TryGetValue(key, out var value)
                    ? value switch
                    {
                        Color c => c,
                        SolidColorBrush b => b.Color ?? Colors.Gray,
                        _ => Colors.Gray,
                    }
                    : Colors.Gray;

            // Entry order is NotAFinding, NotReviewed, Open, NA, and a chart using this palette
            // colors its series by that position.
            resources["StatusChartPalette"] = BuildPalette(
                Get(resources, "FindingStatus_NotAFinding_Color"),
                Get(resources, "FindingStatus_NotReviewed_Color"),
                Get(resources, "FindingStatus_Open_Color"),
                Get(resources, "FindingStatus_NA_Color"));
            resources["SeverityChartPalette"] = BuildPalette(
                Get(resources, "Severity_CAT_I_Color"),
                Get(resources, "Severity_CAT_II_Color"),
                Get(resources, "Severity_CAT_III_Color"));
            resources["SeverityTierChartPalette"] = BuildPalette(
                Get(resources, "Severity_Critical_Color"),
                Get(resources, "Severity_CAT_I_Color"),
                Get(resources, "Severity_CAT_II_Color"),
                Get(resources, "Severity_CAT_III_Color"));
        }

        /// <summary>
        /// Writes a theme dictionary's entries (including ones inherited through
        /// MergedDictionaries) into the target, one by one, and records the keys written.
        /// </summary>
        private static void WriteEntries(ResourceDictionary source, ResourceDictionary target, HashSet<string> written)
        {
            // Merged dictionaries are written first, depth-first, so the source's own entries
            // override inherited ones with the same key.
            foreach (ResourceDictionary merged in source.MergedDictionaries)
                WriteEntries(merged, target, written);
            foreach (var kvp in source)
            {
                // The indexer adds or replaces, so a key already in the target is overwritten
                // instead of throwing.
                target[kvp.Key] = kvp.Value;
                written.Add(kvp.Key);
            }
        }

        private static void EnsureStylesLoaded()
        {
            if (_stylesLoaded) return;
            // Set only once; later swatch changes replace single resources instead of switching
            // this property.
            TelerikThemeResources.AppTheme = TelerikTheme.TelerikMain;
            _stylesLoaded = true;
        }

        // ---- Helpers --------------------------------------------------------

        private void Finish(TelerikTheme theme, bool isDark, string preferenceValue)
        {
            // Keeps the platform light/dark mode in step with the palette, so AppThemeBinding
            // values pick the matching side.
            if (Application.Current is not null)
                Application.Current.UserAppTheme = isDark ? AppTheme.Dark : AppTheme.Light;
            // Visual states re-run only after the resources are in place, and listeners are
            // notified last, so handlers see the finished state.
            RefreshVisualStates();
            // Grid column band colors are repainted from the new palette.
            GridColumnBands.RefreshAll();
            // Saved even when Application.Current is null and no palette was written.
            Preferences.Default.Set(ThemePreferenceKey, preferenceValue);
            ThemeChanged?.Invoke(this, new ThemeChangedEventArgs(theme));
        }

        private static void RefreshVisualStates()
        {
            // Re-runs the visual states of the page and of every VisualElement below it, and
            // repaints any search-panel toolbar among them.
            void VisitPage(Page page)
            {
                ReapplyCurrentVisualState(page);
                foreach (var ve in page.GetVisualTreeDescendants().OfType<VisualElement>())
                {
                    ReapplyCurrentVisualState(ve);
                    RepaintSearchPanelToolbar(ve);
                }
            }

            var app = Application.Current;
            if (app is null) return;

            // Each window's root page and every page on its modal stack are visited, since modal
            // pages are not descendants of the root page.
            foreach (var window in app.Windows)
            {
                var page = window.Page;
                if (page is null) continue;
                VisitPage(page);
                if (page.Navigation?.ModalStack is { } modals)
                    foreach (var modal in modals)
                        VisitPage(modal);
            }
        }

        // A toolbar inside a data grid's search panel is repainted directly from the
        // app-level base and border colors.
        private static void RepaintSearchPanelToolbar(VisualElement ve)
        {
            if (ve is not RadToolbar toolbar) return;

            // Walks up the parents until it finds a DataGridSearchPanel or reaches a Page, so
            // toolbars outside a grid's search panel are left alone.
            bool insideGridSearchPanel = false;
            for (Element p = toolbar.Parent; p != null; p = p.Parent)
            {
                if (p is DataGridSearchPanel) { insideGridSearchPanel = true; break; }
                if (p is Page) break;
            }
            if (!insideGridSearchPanel) return;

            if (Application.Current?.Resources is not { } resources) return;
            // Each color is applied only when the resource exists as a Color; otherwise the
            // toolbar keeps its current value.
            if (resources.TryGetValue("RadBaseColor", out var bgVal) && bgVal is Color bg)
                toolbar.BackgroundColor = bg;
            if (resources.TryGetValue("RadBorderColor", out var borderVal) && borderVal is Color borderColor)
                toolbar.BorderBrush = new SolidColorBrush(borderColor);
        }

        private static void ReapplyCurrentVisualState(VisualElement ve)
        {
            // Go to a different state of the group first, then back to the current one,
            // so its setters run again against the new palette.
            var groups = VisualStateManager.GetVisualStateGroups(ve);
            // Elements with no visual state groups have nothing to re-run.
            if (groups is null || groups.Count == 0) return;

            foreach (var group in groups)
            {
                var current = group.CurrentState?.Name;
                if (current is null) continue;
                // The first state with a different name serves as the detour, so a group in Normal
                // goes there and back to Normal; a group with only one state is skipped.
                var other = group.States.FirstOrDefault(s => s.Name != current)?.Name;
                if (other is null) continue;
                VisualStateManager.GoToState(ve, other);
                VisualStateManager.GoToState(ve, current);
            }
        }

        /// <summary>
        /// Maps the platform themes onto the Main / Main Dark swatches.
        /// </summary>
        private static TelerikTheme Normalize(TelerikTheme theme) => theme switch
        {
            TelerikTheme.PlatformLight => TelerikTheme.TelerikMain,
            TelerikTheme.PlatformDark => TelerikTheme.TelerikMainDark,
            _ => theme
        };

        /// <summary>Runs the action on the UI thread.</summary>
        private static void RunOnMainThread(Action action)
        {
            // On the UI thread the action runs synchronously; from any other thread it is queued
            // and this returns before it runs.
            if (MainThread.IsMainThread) action();
            else MainThread.BeginInvokeOnMainThread(action);
        }

        /// <summary>
        /// Instance wrapper that lets the interface reach the static mapping.
        /// </summary>
        public string GetThemeDisplayName(TelerikTheme theme) => GetDisplayName(theme);

        /// <summary>
        /// The eight built-in swatches get spaced names; the platform themes and any other value
        /// fall back to the enum name, such as "PlatformDark".
        /// </summary>
        public static string GetDisplayName(TelerikTheme theme) => theme switch
        {
            TelerikTheme.TelerikMain           => "Main",
            TelerikTheme.TelerikMainDark       => "Main Dark",
            TelerikTheme.TelerikOceanBlue      => "Ocean Blue",
            TelerikTheme.TelerikOceanBlueDark  => "Ocean Blue Dark",
            TelerikTheme.TelerikPurple         => "Purple",
            TelerikTheme.TelerikPurpleDark     => "Purple Dark",
            TelerikTheme.TelerikTurquoise      => "Turquoise",
            TelerikTheme.TelerikTurquoiseDark  => "Turquoise Dark",
            _ => theme.ToString(),
        };
    }
}
