using Telerik.Theming;
using Telerik.Theming.Platform.Styles;
using Telerik.Theming.Themes;
using Telerik.Theming.Transformation;
using Telerik.Theming.Util;
using Telerik.Theming.Extensibility;
namespace Telerik.Theming.Platform.Styles
{}
