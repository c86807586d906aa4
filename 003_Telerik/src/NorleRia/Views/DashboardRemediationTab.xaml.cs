/*
 * Constructs a content view whose layout comes from its XAML markup.
 */
namespace NorleRia.Views
{
    public partial class DashboardRemediationTab : ContentView
    {
        public DashboardRemediationTab()
        {
            // Builds the XAML-declared elements before anything else can use them.
            InitializeComponent();
        }
    }
}
