namespace VelriLio.Maui.RemediationPlan.ViewModels
{
    /// <summary>
    /// One name/value pair rendered in the finding drawer.
    /// </summary>
    public sealed class DrawerInfoField
    {
        /// <summary>
        /// Value must not be null because IsWide reads it. A value over 60 characters, or with any
        /// line break, goes wide.
        /// </summary>
        public DrawerInfoField(string name, string value)
        {
            Name  = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }

        /// <summary>Long text spans the full width instead of sitting in a half column.</summary>
        public bool IsWide => Value.Length > 60 || Value.Contains('\n');
    }
}
