// The Telerik family's shared variables, merged with every Telerik swatch. Its XAML is not in the
// repo, and the built style sets take no key from it.
namespace Telerik.Theming.Telerik;

public partial class Variables : ResourceDictionary { }
