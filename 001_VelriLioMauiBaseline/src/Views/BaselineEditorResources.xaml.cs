namespace VelriLio.Maui.Baseline.Views;

/// <summary>Resources merged by the baseline editor's tabs.</summary>
public partial class BaselineEditorResources : ResourceDictionary
{
    public BaselineEditorResources()
    {
        InitializeComponent();
    }
}
