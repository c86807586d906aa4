// The Platform style sets TelerikThemeResources builds that have no file of their own, the constructors it
// calls that no file holds, and the loaders of sets whose XAML is lost. Each constructor merges the sets it
// is given first, as the existing ones do.

namespace Telerik.Theming.Platform.Styles;

public partial class Accordion : ResourceDictionary { }

public partial class AutoComplete : ResourceDictionary
{
    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class BadgeView : ResourceDictionary { }

public partial class BottomSheet : ResourceDictionary
{
    public BottomSheet()
    {
        InitializeComponent();
    }
}

public partial class BusyIndicator : ResourceDictionary
{
    public BusyIndicator()
    {
        InitializeComponent();
    }
}

public partial class Calendar : ResourceDictionary { }

public partial class Chat : ResourceDictionary
{
    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class CheckBox : ResourceDictionary { }

public partial class CollectionView : ResourceDictionary { }

public partial class DataForm : ResourceDictionary { }

public partial class DataGrid : ResourceDictionary
{
    // DataGrid.xaml merges files that are not in the repo and is left out, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class Entry : ResourceDictionary
{
    public Entry(ResourceDictionary inputView)
    {
        MergedDictionaries.Add(inputView);
    }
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

public partial class MaskedEntry : ResourceDictionary
{
    public MaskedEntry(ResourceDictionary entry)
    {
        MergedDictionaries.Add(entry);
    }
}

public partial class NavigationView : ResourceDictionary { }

public partial class NumericInput : ResourceDictionary { }

public partial class PdfViewer : ResourceDictionary
{
    public PdfViewer(ResourceDictionary entry, ResourceDictionary toolbar)
    {
        MergedDictionaries.Add(entry);
        MergedDictionaries.Add(toolbar);
    }
}

public partial class Pickers : ResourceDictionary
{
    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class PromptInput : ResourceDictionary
{
    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class RichTextEditor : ResourceDictionary
{
    public RichTextEditor(ResourceDictionary buttons, ResourceDictionary toolbar)
    {
        MergedDictionaries.Add(buttons);
        MergedDictionaries.Add(toolbar);
        InitializeComponent();
    }

    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class Scheduler : ResourceDictionary
{
    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class SegmentedControl : ResourceDictionary
{
    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class SignaturePad : ResourceDictionary { }

public partial class SlideView : ResourceDictionary { }

public partial class SpeechToTextButton : ResourceDictionary
{
    // The XAML with this set's styles is not in the repo, so it loads nothing.
    private void InitializeComponent() { }
}

public partial class TabView : ResourceDictionary { }

public partial class Toolbar : ResourceDictionary
{
    public Toolbar(ResourceDictionary entry)
    {
        MergedDictionaries.Add(entry);
        InitializeComponent();
    }
}

public partial class TreeDataGrid : ResourceDictionary
{
    public TreeDataGrid(ResourceDictionary dataGrid)
    {
        MergedDictionaries.Add(dataGrid);
    }
}

public partial class TreeView : ResourceDictionary { }
