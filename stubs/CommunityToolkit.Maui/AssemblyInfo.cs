// Stand-in for CommunityToolkit.Maui: the XAML namespace and the namespaces the code only imports.
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

// These namespaces are named only in using directives; a namespace exists once a type is in it.
namespace CommunityToolkit.Maui { static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Core.Primitives { static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Media { static class NamespaceMarker { } }
