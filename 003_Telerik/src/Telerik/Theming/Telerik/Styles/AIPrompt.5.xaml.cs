using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System.Diagnostics.CodeAnalysis;
using System;

namespace Telerik.Theming.Telerik.Styles 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AIPrompt :  ResourceDictionary
    {
        [SuppressMessage("Microsoft.Style", "IDE0060:Remove unused parameter", Justification = "It is used in non-debug build.")]
        public AIPrompt()
        { 

#if DEBUG && WINDOWS
            if (System.Diagnostics.Debugger.IsAttached)
            {
                this.WinBuildCheck("NorleRia.TelerikTheming.Styles.Telerik.AIPrompt.xaml");
            }
#endif

#if TELERIK_OPTIMIZED_RD
            InitializeComponent();
#else
            var resourceLocator = new Uri("/TelerikTheming/Styles/Telerik/AIPrompt.xaml".Trim(new char[] { '/' }), UriKind.Relative); 
            Microsoft.Maui.Controls.Xaml.Extensions.LoadFromXaml(this, resourceLocator);
#endif
            
            this.BeforeThemeResourcesLoaded?.Invoke();
            
#if TELERIK_OPTIMIZED_RD
            OnResourcesLoaded();
#else
            ((Microsoft.Maui.Controls.Xaml.IResourcesLoader)this).ResourcesLoaded += (sender, e) =>
            { 
                OnResourcesLoaded();
            };
#endif
        }

        partial void OnResourcesLoaded();
    }
}
