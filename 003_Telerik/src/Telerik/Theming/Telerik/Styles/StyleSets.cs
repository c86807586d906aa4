// The Telerik style sets TelerikThemeResources builds that have no file of their own, the constructors it
// calls that no file holds, and the loaders of sets whose XAML is lost. Each constructor merges the sets it
// is given first, as the existing ones do.

namespace Telerik.Theming.Telerik.Styles;

public partial class AIPrompt : ResourceDictionary
{
    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class Accordion : ResourceDictionary { }

public partial class AutoComplete : ResourceDictionary { }

public partial class BadgeView : ResourceDictionary { }

public partial class Buttons : ResourceDictionary
{
    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class Calendar : ResourceDictionary { }

public partial class Chart : ResourceDictionary { }

public partial class Chat : ResourceDictionary
{
    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class CheckBox : ResourceDictionary { }

public partial class CollectionView : ResourceDictionary { }

public partial class ComboBox : ResourceDictionary
{
    public ComboBox(ResourceDictionary buttons)
    {
        MergedDictionaries.Add(buttons);
    }
}

public partial class DataForm : ResourceDictionary { }

public partial class DataGrid : ResourceDictionary
{
    public DataGrid(ResourceDictionary buttons, ResourceDictionary collectionView, ResourceDictionary segmentedControl)
    {
        MergedDictionaries.Add(buttons);
        MergedDictionaries.Add(collectionView);
        MergedDictionaries.Add(segmentedControl);
        InitializeComponent();
    }

    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class DataPager : ResourceDictionary
{
    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class Entry : ResourceDictionary
{
    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class Expander : ResourceDictionary { }

public partial class GridSplitter : ResourceDictionary { }

public partial class ImageEditor : ResourceDictionary
{
    public ImageEditor(ResourceDictionary buttons, ResourceDictionary toolbar)
    {
        MergedDictionaries.Add(buttons);
        MergedDictionaries.Add(toolbar);
    }
}

public partial class LinearProgressBar : ResourceDictionary { }

public partial class NavigationView : ResourceDictionary { }

public partial class NumericInput : ResourceDictionary
{
    public NumericInput(ResourceDictionary buttons)
    {
        MergedDictionaries.Add(buttons);
    }
}

public partial class PdfViewer : ResourceDictionary
{
    public PdfViewer(ResourceDictionary busyIndicator, ResourceDictionary entry, ResourceDictionary toolbar)
    {
        MergedDictionaries.Add(busyIndicator);
        MergedDictionaries.Add(entry);
        MergedDictionaries.Add(toolbar);
    }
}

public partial class Pickers : ResourceDictionary
{
    public Pickers(ResourceDictionary buttons)
    {
        MergedDictionaries.Add(buttons);
    }
}

public partial class PromptInput : ResourceDictionary
{
    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class Rating : ResourceDictionary { }

public partial class RichTextEditor : ResourceDictionary
{
    public RichTextEditor(ResourceDictionary buttons, ResourceDictionary toolbar)
    {
        MergedDictionaries.Add(buttons);
        MergedDictionaries.Add(toolbar);
    }
}

public partial class Scheduler : ResourceDictionary
{
    public Scheduler(ResourceDictionary buttons)
    {
        MergedDictionaries.Add(buttons);
        InitializeComponent();
    }

    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class SignaturePad : ResourceDictionary { }

public partial class SlideView : ResourceDictionary { }

public partial class Sliders : ResourceDictionary
{
    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class TreeDataGrid : ResourceDictionary
{
    public TreeDataGrid(ResourceDictionary dataGrid)
    {
        MergedDictionaries.Add(dataGrid);
    }
}

public partial class TreeView : ResourceDictionary
{
    public TreeView(ResourceDictionary checkBox)
    {
        MergedDictionaries.Add(checkBox);
    }
}
