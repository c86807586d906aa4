// Stand-in for Telerik UI for MAUI: fonts, chart palettes and the right drawer, as the project uses them.
namespace Telerik.Maui
{
    public static class TelerikFont
    {
        public const string Name = "telerikfont";
        // Glyphs of the icon font; the stand-in draws none, so any private-use code points do.
        public const string IconCancel = "\ue001";
        public const string IconCancel2 = "\ue002";
        public const string IconError = "\ue003";
        public const string IconMicrophone = "\ue004";
        public const string IconStopRecording = "\ue005";
    }

    public class StateChangedEventArgs(Telerik.Maui.Controls.RightDrawer.RightDrawerState newState) : EventArgs
    {
        public Telerik.Maui.Controls.RightDrawer.RightDrawerState NewState { get; } = newState;
    }
}

namespace Telerik.Maui.Controls.Compatibility.Chart
{
    public class PaletteEntry(Color fill, Color stroke)
    {
        public Color FillColor { get; } = fill;
        public Color StrokeColor { get; } = stroke;
    }

    public class ChartPalette
    {
        public List<PaletteEntry> Entries { get; } = new();
    }
}

namespace Telerik.Maui.Controls.RightDrawer
{
    public enum RightDrawerState { Closed, Open }

    /// <summary>A drawer on the right: open while <see cref="IsOpen"/>.</summary>
    public class RadRightDrawer : ContentView
    {
        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(RadRightDrawer), false, BindingMode.TwoWay,
                propertyChanged: (b, _, n) => ((RadRightDrawer)b).StateChanged?.Invoke(b,
                    new StateChangedEventArgs((bool)n ? RightDrawerState.Open : RightDrawerState.Closed)));

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public DataTemplate? DrawerContentTemplate { get; set; }
        public DataTemplate? DrawerHandleTemplate { get; set; }
        public double DrawerWidth { get; set; }
        public double WidthSize { get; set; }
        public Color? HandleBackgroundColor { get; set; }
        public double HandleCornerRadius { get; set; }
        public double HandleHeight { get; set; }
        public double HandleWidth { get; set; }

        public event EventHandler<StateChangedEventArgs>? StateChanged;
    }
}
