/*
 * Builds the merged resource set for a chosen theme and lets it be swapped at run time. Each
 * swatch, each variables set and each per-control style dictionary is held in a static lazily
 * built dictionary that every instance shares, and some of them are built from others passed into
 * their constructors. Setting Theme clears this dictionary's merged list and rebuilds it: one
 * swatch, the matching variables set, then every style dictionary of the Platform or Telerik
 * family picked by the theme name's prefix. Current finds the instance merged into the running
 * application's resources, and AppTheme goes through it. PrefetchAsync builds all 94 dictionaries
 * ahead of time, one dispatcher callback each, and reports progress as it goes.
 */
namespace NorleRia
{
    public partial class TelerikThemeResources : ResourceDictionary
    {
        /// <summary>
        /// Runs the XAML-generated initialisation first, then merges the dictionaries for the
        /// current Theme value. No theme has been assigned yet, so the field still holds the enum's
        /// default value, and the switch in MergeThemeResources decides what is merged for it.
        /// </summary>
        public TelerikThemeResources() {
            InitializeComponent ();
            MergeThemeResources ();
        }

        /// <summary>
        /// Locates the instance that the running application has merged into its resources. Returns
        /// null when no Application exists yet, or when none of the application's merged
        /// dictionaries is of this type.
        /// </summary>
        public static TelerikThemeResources Current {
            get { 
                var mauiApp = Application.Current;
                
                if (mauiApp is null) {
                    return null;
                }

				var mergedDictionaries = mauiApp.Resources.MergedDictionaries;
				// Only the top level of the application's merged list is searched, so an instance
				// nested inside another merged dictionary is not found. With several instances,
				// the first in list order wins.
				return mergedDictionaries.OfType<TelerikThemeResources> ().FirstOrDefault ();
            }
        }

        /// <summary>
        /// Static shortcut for reading or switching the theme of the application-wide instance. It
        /// dereferences Current without a check, so it needs an application whose resources already
        /// contain an instance. Otherwise both the getter and the setter throw a
        /// NullReferenceException.
        /// </summary>
        public static TelerikTheme AppTheme {
			get => Current.Theme;
			set => Current.Theme = value;
		}

        /// <summary>
        /// Backing field for Theme. It keeps the enum's default value until the setter runs.
        /// </summary>
        TelerikTheme theme;
        /// <summary>
        /// Choosing a theme replaces the whole merged contents of this dictionary, not just the
        /// colours.
        /// </summary>
        public TelerikTheme Theme {
            get => theme;
            set {
            	// Assigning the same theme again returns early, so repeated assignments don't
            	// clear and re-merge the 43 dictionaries a Platform or Telerik theme holds.
            	if (theme == value) {
            		return;
            	}

            	theme = value;
            	// Clearing first is required because MergeThemeResources only adds. Without it,
            	// the previous theme's swatch and styles would stay in the list next to the new
            	// ones. Every merged entry of this instance is removed, including any added from
            	// outside this class. The shared static dictionaries themselves are not rebuilt,
            	// and the next merge reuses the same instances.
            	MergedDictionaries.Clear ();
            	// Rebuilds from the new value. An unknown value throws here, after the old entries
            	// are gone and after the field already holds the new value.
            	MergeThemeResources ();
            }
        }

        /// <summary>
        /// Forces every lazily built dictionary ahead of use, so that a later theme switch finds
        /// them already constructed. progress receives (done, total) and may be null. A running
        /// Application is required, since each item is built through its dispatcher.
        /// </summary>
        public static async Task PrefetchAsync(Action<int, int> progress)
        {
            // Covers both families: 10 swatches, 2 variables sets, 41 Platform style dictionaries
            // and 41 Telerik style dictionaries, 94 entries in all. A dictionary whose
            // dependencies appear later in the list forces them early, and those later entries
            // then finish at once from the cache.
            var tasks = new List<Lazy<ResourceDictionary>>(){
                Platform_Swatch_Light,
                Platform_Swatch_Dark,
                Telerik_Swatch_Main,
                Telerik_Swatch_MainDark,
                Telerik_Swatch_OceanBlue,
                Telerik_Swatch_OceanBlueDark,
                Telerik_Swatch_Purple,
                Telerik_Swatch_PurpleDark,
                Telerik_Swatch_Turquoise,
                Telerik_Swatch_TurquoiseDark,
                Platform_Variables,
                Telerik_Variables,
                Platform_AIPrompt_Styles,
                Platform_Accordion_Styles,
                Platform_AutoComplete_Styles,
                Platform_BadgeView_Styles,
                Platform_BottomSheet_Styles,
                Platform_BusyIndicator_Styles,
                Platform_Buttons_Styles,
                Platform_Calendar_Styles,
                Platform_Chat_Styles,
                Platform_CheckBox_Styles,
                Platform_CollectionView_Styles,
                Platform_ComboBox_Styles,
                Platform_DataGrid_Styles,
                Platform_DataForm_Styles,
                Platform_DataPager_Styles,
                Platform_Editor_Styles,
                Platform_Entry_Styles,
                Platform_Expander_Styles,
                Platform_GridSplitter_Styles,
                Platform_ImageEditor_Styles,
                Platform_InputView_Styles,
                Platform_LinearProgressBar_Styles,
                Platform_MaskedEntry_Styles,
                Platform_NavigationView_Styles,
                Platform_NumericInput_Styles,
                Platform_PdfViewer_Styles,
                Platform_Pickers_Styles,
                Platform_PromptInput_Styles,
                Platform_Rating_Styles,
                Platform_RichTextEditor_Styles,
                Platform_Scheduler_Styles,
                Platform_SegmentedControl_Styles,
                Platform_SignaturePad_Styles,
                Platform_Skeleton_Styles,
                Platform_Sliders_Styles,
                Platform_SlideView_Styles,
                Platform_SpeechToTextButton_Styles,
                Platform_TabView_Styles,
                Platform_Toolbar_Styles,
                Platform_TreeDataGrid_Styles,
                Platform_TreeView_Styles,
                Telerik_AIPrompt_Styles,
                Telerik_Accordion_Styles,
                Telerik_AutoComplete_Styles,
                Telerik_BadgeView_Styles,
                Telerik_BottomSheet_Styles,
                Telerik_BusyIndicator_Styles,
                Telerik_Buttons_Styles,
                Telerik_Calendar_Styles,
                Telerik_Chat_Styles,
                Telerik_Chart_Styles,
                Telerik_CheckBox_Styles,
                Telerik_CollectionView_Styles,
                Telerik_ComboBox_Styles,
                Telerik_DataGrid_Styles,
                Telerik_DataForm_Styles,
                Telerik_DataPager_Styles,
                Telerik_Editor_Styles,
                Telerik_Entry_Styles,
                Telerik_Expander_Styles,
                Telerik_GridSplitter_Styles,
                Telerik_ImageEditor_Styles,
                Telerik_InputView_Styles,
                Telerik_LinearProgressBar_Styles,
                Telerik_NavigationView_Styles,
                Telerik_NumericInput_Styles,
                Telerik_PdfViewer_Styles,
                Telerik_Pickers_Styles,
                Telerik_PromptInput_Styles,
                Telerik_Rating_Styles,
                Telerik_RichTextEditor_Styles,
                Telerik_Scheduler_Styles,
                Telerik_SegmentedControl_Styles,
                Telerik_SignaturePad_Styles,
                Telerik_Skeleton_Styles,
                Telerik_Sliders_Styles,
                Telerik_SlideView_Styles,
                Telerik_SpeechToTextButton_Styles,
                Telerik_TabView_Styles,
                Telerik_Toolbar_Styles,
                Telerik_TreeDataGrid_Styles,
                Telerik_TreeView_Styles
            };
            
            if(tasks.Count == 0)
            {
            	progress?.Invoke(1, 1);
            	return;
            }

            // Reports (0, 94) before any work, so a caller can show an empty bar first.
            progress?.Invoke(0, tasks.Count);

            // Runs strictly one item at a time: the next dictionary is not dispatched until the
            // previous callback has completed.
            for (var i = 0; i < tasks.Count; i++)
            {
                await PrefetchResourceDictionaryAsync(tasks[i]);
                // Reports after each item, for example (1, 94) after the light Platform swatch,
                // ending at (94, 94).
                progress?.Invoke(i + 1, tasks.Count);
            }
        }

        /// <summary>
        /// Builds a single lazy dictionary on the application's dispatcher and finishes once that
        /// callback has run. The returned task completes through the TaskCompletionSource, not
        /// through the dispatch call.
        /// </summary>
        async static Task PrefetchResourceDictionaryAsync(Lazy<ResourceDictionary> lazyResourceDictionary)
        {
            // Bridges the callback-based dispatch to an awaitable task.
            var tcs = new TaskCompletionSource();

            // Even with a zero delay, the work is queued as its own dispatcher callback, so other
            // queued UI work can run between successive items. The boolean result of the dispatch
            // is discarded.
            _ = Application.Current.Dispatcher.DispatchDelayed(
                TimeSpan.FromMilliseconds(0),
                () => {
                    // Reading Value runs the factory at most once, and its constructor arguments
                    // are forced first, so one call may build several dictionaries. Later reads
                    // return the cached instance.
                    var resources = lazyResourceDictionary.Value;
                    // The dictionary is merged into the application's resources and then removed
                    // straight away, so the application's merged list ends as it was before the
                    // call.
                    Application.Current.Resources.MergedDictionaries.Add(resources);
                    Application.Current.Resources.MergedDictionaries.Remove(resources);
                    // Signals the awaiting PrefetchAsync loop that this item is done.
                    tcs.SetResult ();
                    return;
                })
            ;

            // Resumes only after the dispatched callback has set the result.
            await tcs.Task;
        }

        /// <summary>
        /// Appends dictionaries for the current Theme in a fixed order: the swatch, then the
        /// variables set of the same family, then that family's control styles. It never removes
        /// anything, so any caller other than the constructor must clear MergedDictionaries first,
        /// as the Theme setter does. Example: TelerikOceanBlueDark yields the OceanBlueDark swatch,
        /// Telerik_Variables and 41 Telerik style dictionaries, 43 entries in all.
        /// </summary>
        void MergeThemeResources() {
            // Each theme pairs exactly one swatch with its family's variables set. All eight
            // Telerik swatches share the same Telerik_Variables instance, and both Platform
            // swatches share Platform_Variables.
            switch (Theme) {
                case TelerikTheme.PlatformLight:
                    MergedDictionaries.Add(Platform_Swatch_Light.Value);
                    MergedDictionaries.Add(Platform_Variables.Value);
                    break;
                case TelerikTheme.PlatformDark:
                    MergedDictionaries.Add(Platform_Swatch_Dark.Value);
                    MergedDictionaries.Add(Platform_Variables.Value);
                    break;
                case TelerikTheme.TelerikMain:
                    MergedDictionaries.Add(Telerik_Swatch_Main.Value);
                    MergedDictionaries.Add(Telerik_Variables.Value);
                    break;
                case TelerikTheme.TelerikMainDark:
                    MergedDictionaries.Add(Telerik_Swatch_MainDark.Value);
                    MergedDictionaries.Add(Telerik_Variables.Value);
                    break;
                case TelerikTheme.TelerikOceanBlue:
                    MergedDictionaries.Add(Telerik_Swatch_OceanBlue.Value);
                    MergedDictionaries.Add(Telerik_Variables.Value);
                    break;
                case TelerikTheme.TelerikOceanBlueDark:
                    MergedDictionaries.Add(Telerik_Swatch_OceanBlueDark.Value);
                    MergedDictionaries.Add(Telerik_Variables.Value);
                    break;
                case TelerikTheme.TelerikPurple:
                    MergedDictionaries.Add(Telerik_Swatch_Purple.Value);
                    MergedDictionaries.Add(Telerik_Variables.Value);
                    break;
                case TelerikTheme.TelerikPurpleDark:
                    MergedDictionaries.Add(Telerik_Swatch_PurpleDark.Value);
                    MergedDictionaries.Add(Telerik_Variables.Value);
                    break;
                case TelerikTheme.TelerikTurquoise:
                    MergedDictionaries.Add(Telerik_Swatch_Turquoise.Value);
                    MergedDictionaries.Add(Telerik_Variables.Value);
                    break;
                case TelerikTheme.TelerikTurquoiseDark:
                    MergedDictionaries.Add(Telerik_Swatch_TurquoiseDark.Value);
                    MergedDictionaries.Add(Telerik_Variables.Value);
                    break;
                // Default merges no swatch and no variables. Its name starts with neither prefix
                // checked below, so nothing at all is merged for it.
                case TelerikTheme.Default:
                    break;
                // Any value outside the listed members, such as an integer cast to the enum,
                // throws here before the prefix checks run.
                default:
                    throw new Exception ($"Theme not available, key: {Theme}");
            }

            // The style family is chosen from the enum member's name, not from the switch above. A
            // member added to the enum must therefore keep the Platform or Telerik prefix to
            // receive control styles. PlatformLight and PlatformDark both land here.
            if(Theme.ToString().StartsWith("Platform"))
            {
                // The Platform family has MaskedEntry styles and no Chart styles, and the Telerik
                // list below is the reverse. Each list holds 41 entries, in the same order as in
                // PrefetchAsync.
                MergedDictionaries.Add(Platform_AIPrompt_Styles.Value);
                MergedDictionaries.Add(Platform_Accordion_Styles.Value);
                MergedDictionaries.Add(Platform_AutoComplete_Styles.Value);
                MergedDictionaries.Add(Platform_BadgeView_Styles.Value);
                MergedDictionaries.Add(Platform_BottomSheet_Styles.Value);
                MergedDictionaries.Add(Platform_BusyIndicator_Styles.Value);
                MergedDictionaries.Add(Platform_Buttons_Styles.Value);
                MergedDictionaries.Add(Platform_Calendar_Styles.Value);
                MergedDictionaries.Add(Platform_Chat_Styles.Value);
                MergedDictionaries.Add(Platform_CheckBox_Styles.Value);
                MergedDictionaries.Add(Platform_CollectionView_Styles.Value);
                MergedDictionaries.Add(Platform_ComboBox_Styles.Value);
                MergedDictionaries.Add(Platform_DataGrid_Styles.Value);
                MergedDictionaries.Add(Platform_DataForm_Styles.Value);
                MergedDictionaries.Add(Platform_DataPager_Styles.Value);
                MergedDictionaries.Add(Platform_Editor_Styles.Value);
                MergedDictionaries.Add(Platform_Entry_Styles.Value);
                MergedDictionaries.Add(Platform_Expander_Styles.Value);
                MergedDictionaries.Add(Platform_GridSplitter_Styles.Value);
                MergedDictionaries.Add(Platform_ImageEditor_Styles.Value);
                MergedDictionaries.Add(Platform_InputView_Styles.Value);
                MergedDictionaries.Add(Platform_LinearProgressBar_Styles.Value);
                MergedDictionaries.Add(Platform_MaskedEntry_Styles.Value);
                MergedDictionaries.Add(Platform_NavigationView_Styles.Value);
                MergedDictionaries.Add(Platform_NumericInput_Styles.Value);
                MergedDictionaries.Add(Platform_PdfViewer_Styles.Value);
                MergedDictionaries.Add(Platform_Pickers_Styles.Value);
                MergedDictionaries.Add(Platform_PromptInput_Styles.Value);
                MergedDictionaries.Add(Platform_Rating_Styles.Value);
                MergedDictionaries.Add(Platform_RichTextEditor_Styles.Value);
                MergedDictionaries.Add(Platform_Scheduler_Styles.Value);
                MergedDictionaries.Add(Platform_SegmentedControl_Styles.Value);
                MergedDictionaries.Add(Platform_SignaturePad_Styles.Value);
                MergedDictionaries.Add(Platform_Skeleton_Styles.Value);
                MergedDictionaries.Add(Platform_Sliders_Styles.Value);
                MergedDictionaries.Add(Platform_SlideView_Styles.Value);
                MergedDictionaries.Add(Platform_SpeechToTextButton_Styles.Value);
                MergedDictionaries.Add(Platform_TabView_Styles.Value);
                MergedDictionaries.Add(Platform_Toolbar_Styles.Value);
                MergedDictionaries.Add(Platform_TreeDataGrid_Styles.Value);
                MergedDictionaries.Add(Platform_TreeView_Styles.Value);
            }

            // The two prefixes exclude each other, so at most one of these blocks runs.
            if(Theme.ToString().StartsWith("Telerik"))
            {
                // The Buttons instance added here is the same object that Chat, ComboBox, DataGrid
                // and others received in their constructors, because each lazy caches one instance
                // per process.
                MergedDictionaries.Add(Telerik_AIPrompt_Styles.Value);
                MergedDictionaries.Add(Telerik_Accordion_Styles.Value);
                MergedDictionaries.Add(Telerik_AutoComplete_Styles.Value);
                MergedDictionaries.Add(Telerik_BadgeView_Styles.Value);
                MergedDictionaries.Add(Telerik_BottomSheet_Styles.Value);
                MergedDictionaries.Add(Telerik_BusyIndicator_Styles.Value);
                MergedDictionaries.Add(Telerik_Buttons_Styles.Value);
                MergedDictionaries.Add(Telerik_Calendar_Styles.Value);
                MergedDictionaries.Add(Telerik_Chat_Styles.Value);
                MergedDictionaries.Add(Telerik_Chart_Styles.Value);
                MergedDictionaries.Add(Telerik_CheckBox_Styles.Value);
                MergedDictionaries.Add(Telerik_CollectionView_Styles.Value);
                MergedDictionaries.Add(Telerik_ComboBox_Styles.Value);
                MergedDictionaries.Add(Telerik_DataGrid_Styles.Value);
                MergedDictionaries.Add(Telerik_DataForm_Styles.Value);
                MergedDictionaries.Add(Telerik_DataPager_Styles.Value);
                MergedDictionaries.Add(Telerik_Editor_Styles.Value);
                MergedDictionaries.Add(Telerik_Entry_Styles.Value);
                MergedDictionaries.Add(Telerik_Expander_Styles.Value);
                MergedDictionaries.Add(Telerik_GridSplitter_Styles.Value);
                MergedDictionaries.Add(Telerik_ImageEditor_Styles.Value);
                MergedDictionaries.Add(Telerik_InputView_Styles.Value);
                MergedDictionaries.Add(Telerik_LinearProgressBar_Styles.Value);
                MergedDictionaries.Add(Telerik_NavigationView_Styles.Value);
                MergedDictionaries.Add(Telerik_NumericInput_Styles.Value);
                MergedDictionaries.Add(Telerik_PdfViewer_Styles.Value);
                MergedDictionaries.Add(Telerik_Pickers_Styles.Value);
                MergedDictionaries.Add(Telerik_PromptInput_Styles.Value);
                MergedDictionaries.Add(Telerik_Rating_Styles.Value);
                MergedDictionaries.Add(Telerik_RichTextEditor_Styles.Value);
                MergedDictionaries.Add(Telerik_Scheduler_Styles.Value);
                MergedDictionaries.Add(Telerik_SegmentedControl_Styles.Value);
                MergedDictionaries.Add(Telerik_SignaturePad_Styles.Value);
                MergedDictionaries.Add(Telerik_Skeleton_Styles.Value);
                MergedDictionaries.Add(Telerik_Sliders_Styles.Value);
                MergedDictionaries.Add(Telerik_SlideView_Styles.Value);
                MergedDictionaries.Add(Telerik_SpeechToTextButton_Styles.Value);
                MergedDictionaries.Add(Telerik_TabView_Styles.Value);
                MergedDictionaries.Add(Telerik_Toolbar_Styles.Value);
                MergedDictionaries.Add(Telerik_TreeDataGrid_Styles.Value);
                MergedDictionaries.Add(Telerik_TreeView_Styles.Value);
            }
        }

        /// <summary>
        /// Every dictionary is held in a static Lazy: it is built on first access to Value and then
        /// shared by all instances and all theme switches. The default Lazy mode is thread-safe and
        /// runs each factory at most once, even under concurrent access.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Platform_Swatch_Light = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Swatches.Light();
        });

        static readonly Lazy<ResourceDictionary> Platform_Swatch_Dark = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Swatches.Dark();
        });

        /// <summary>
        /// Shared by both Platform swatches.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Platform_Variables = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Variables();
        });

        /// <summary>
        /// Factories may reference fields declared further down, such as Platform_Editor_Styles
        /// here. Static fields are initialised in order, but a factory only runs on first Value
        /// access, after all of them are set. Building AIPrompt forces Editor, which in turn forces
        /// InputView.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Platform_AIPrompt_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.AIPrompt(Platform_Editor_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Platform_Accordion_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.Accordion();
        });

        static readonly Lazy<ResourceDictionary> Platform_AutoComplete_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.AutoComplete();
        });

        static readonly Lazy<ResourceDictionary> Platform_BadgeView_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.BadgeView();
        });

        static readonly Lazy<ResourceDictionary> Platform_BottomSheet_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.BottomSheet();
        });

        static readonly Lazy<ResourceDictionary> Platform_BusyIndicator_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.BusyIndicator();
        });

        /// <summary>
        /// Passed to the Platform DataGrid, ImageEditor and RichTextEditor, which therefore all
        /// share this one instance.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Platform_Buttons_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.Buttons();
        });

        static readonly Lazy<ResourceDictionary> Platform_Calendar_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.Calendar();
        });

        /// <summary>
        /// A Lazy whose factory reads its own Value throws InvalidOperationException, so these
        /// constructor dependencies must stay free of cycles. Chat forces PromptInput, which forces
        /// Entry and then InputView, and also forces CollectionView.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Platform_Chat_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.Chat(Platform_PromptInput_Styles.Value, Platform_CollectionView_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Platform_CheckBox_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.CheckBox();
        });

        static readonly Lazy<ResourceDictionary> Platform_CollectionView_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.CollectionView();
        });

        static readonly Lazy<ResourceDictionary> Platform_ComboBox_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.ComboBox();
        });

        /// <summary>
        /// Buttons, CollectionView and SegmentedControl are passed as the same cached instances
        /// that MergeThemeResources later merges on their own.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Platform_DataGrid_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.DataGrid(Platform_Buttons_Styles.Value, Platform_CollectionView_Styles.Value, Platform_SegmentedControl_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Platform_DataForm_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.DataForm();
        });

        static readonly Lazy<ResourceDictionary> Platform_DataPager_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.DataPager();
        });

        /// <summary>
        /// Editor and Entry both receive the single InputView instance.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Platform_Editor_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.Editor(Platform_InputView_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Platform_Entry_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.Entry(Platform_InputView_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Platform_Expander_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.Expander();
        });

        static readonly Lazy<ResourceDictionary> Platform_GridSplitter_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.GridSplitter();
        });

        static readonly Lazy<ResourceDictionary> Platform_ImageEditor_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.ImageEditor(Platform_Buttons_Styles.Value, Platform_Toolbar_Styles.Value);
        });

        /// <summary>
        /// Root of the Platform input chain: Editor and Entry take it, and MaskedEntry, PdfViewer,
        /// PromptInput and Toolbar reach it through Entry.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Platform_InputView_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.InputView();
        });

        static readonly Lazy<ResourceDictionary> Platform_LinearProgressBar_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.LinearProgressBar();
        });

        /// <summary>
        /// MaskedEntry exists only in the Platform family. No Telerik counterpart is declared or
        /// merged.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Platform_MaskedEntry_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.MaskedEntry(Platform_Entry_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Platform_NavigationView_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.NavigationView();
        });

        static readonly Lazy<ResourceDictionary> Platform_NumericInput_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.NumericInput();
        });

        static readonly Lazy<ResourceDictionary> Platform_PdfViewer_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.PdfViewer(Platform_Entry_Styles.Value, Platform_Toolbar_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Platform_Pickers_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.Pickers();
        });

        static readonly Lazy<ResourceDictionary> Platform_PromptInput_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.PromptInput(Platform_Entry_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Platform_Rating_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.Rating();
        });

        static readonly Lazy<ResourceDictionary> Platform_RichTextEditor_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.RichTextEditor(Platform_Buttons_Styles.Value, Platform_Toolbar_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Platform_Scheduler_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.Scheduler();
        });

        static readonly Lazy<ResourceDictionary> Platform_SegmentedControl_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.SegmentedControl();
        });

        static readonly Lazy<ResourceDictionary> Platform_SignaturePad_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.SignaturePad();
        });

        static readonly Lazy<ResourceDictionary> Platform_Skeleton_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.Skeleton();
        });

        static readonly Lazy<ResourceDictionary> Platform_Sliders_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.Sliders();
        });

        static readonly Lazy<ResourceDictionary> Platform_SlideView_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.SlideView();
        });

        static readonly Lazy<ResourceDictionary> Platform_SpeechToTextButton_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.SpeechToTextButton();
        });

        static readonly Lazy<ResourceDictionary> Platform_TabView_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.TabView();
        });

        /// <summary>
        /// Unlike the Telerik Toolbar, this one takes the Entry dictionary. As a result,
        /// ImageEditor and RichTextEditor in this family also force Entry and InputView through it.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Platform_Toolbar_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.Toolbar(Platform_Entry_Styles.Value);
        });

        /// <summary>
        /// Depends on DataGrid, so on a cold start building it first builds DataGrid and its three
        /// dependencies, five dictionaries in all.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Platform_TreeDataGrid_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.TreeDataGrid(Platform_DataGrid_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Platform_TreeView_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Platform.Styles.TreeView();
        });

        /// <summary>
        /// The eight Telerik swatches follow, and each Telerik theme merges exactly one of them.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Telerik_Swatch_Main = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Swatches.Main();
        });

        static readonly Lazy<ResourceDictionary> Telerik_Swatch_MainDark = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Swatches.MainDark();
        });

        static readonly Lazy<ResourceDictionary> Telerik_Swatch_OceanBlue = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Swatches.OceanBlue();
        });

        static readonly Lazy<ResourceDictionary> Telerik_Swatch_OceanBlueDark = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Swatches.OceanBlueDark();
        });

        static readonly Lazy<ResourceDictionary> Telerik_Swatch_Purple = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Swatches.Purple();
        });

        static readonly Lazy<ResourceDictionary> Telerik_Swatch_PurpleDark = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Swatches.PurpleDark();
        });

        static readonly Lazy<ResourceDictionary> Telerik_Swatch_Turquoise = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Swatches.Turquoise();
        });

        static readonly Lazy<ResourceDictionary> Telerik_Swatch_TurquoiseDark = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Swatches.TurquoiseDark();
        });

        /// <summary>
        /// One Telerik variables set serves all eight Telerik swatches.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Telerik_Variables = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Variables();
        });

        /// <summary>
        /// Unlike the Platform AIPrompt, this one also takes Buttons, so forcing it builds Buttons,
        /// Editor and InputView.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Telerik_AIPrompt_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.AIPrompt(Telerik_Buttons_Styles.Value, Telerik_Editor_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Telerik_Accordion_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.Accordion();
        });

        static readonly Lazy<ResourceDictionary> Telerik_AutoComplete_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.AutoComplete();
        });

        static readonly Lazy<ResourceDictionary> Telerik_BadgeView_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.BadgeView();
        });

        static readonly Lazy<ResourceDictionary> Telerik_BottomSheet_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.BottomSheet();
        });

        static readonly Lazy<ResourceDictionary> Telerik_BusyIndicator_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.BusyIndicator();
        });

        /// <summary>
        /// The most shared Telerik dictionary: AIPrompt, Chat, ComboBox, DataGrid, ImageEditor,
        /// NumericInput, Pickers, PromptInput, RichTextEditor and Scheduler all receive this
        /// instance.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Telerik_Buttons_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.Buttons();
        });

        static readonly Lazy<ResourceDictionary> Telerik_Calendar_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.Calendar();
        });

        /// <summary>
        /// Forces Buttons, then PromptInput (which reads Buttons again from the cache and forces
        /// Entry and InputView), then CollectionView. Buttons is built only once.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Telerik_Chat_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.Chat(Telerik_Buttons_Styles.Value, Telerik_PromptInput_Styles.Value, Telerik_CollectionView_Styles.Value);
        });

        /// <summary>
        /// Chart is merged only for Telerik themes. The Platform family declares no Chart
        /// dictionary.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Telerik_Chart_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.Chart();
        });

        static readonly Lazy<ResourceDictionary> Telerik_CheckBox_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.CheckBox();
        });

        static readonly Lazy<ResourceDictionary> Telerik_CollectionView_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.CollectionView();
        });

        static readonly Lazy<ResourceDictionary> Telerik_ComboBox_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.ComboBox(Telerik_Buttons_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Telerik_DataGrid_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.DataGrid(Telerik_Buttons_Styles.Value, Telerik_CollectionView_Styles.Value, Telerik_SegmentedControl_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Telerik_DataForm_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.DataForm();
        });

        static readonly Lazy<ResourceDictionary> Telerik_DataPager_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.DataPager();
        });

        static readonly Lazy<ResourceDictionary> Telerik_Editor_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.Editor(Telerik_InputView_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Telerik_Entry_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.Entry(Telerik_InputView_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Telerik_Expander_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.Expander();
        });

        static readonly Lazy<ResourceDictionary> Telerik_GridSplitter_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.GridSplitter();
        });

        static readonly Lazy<ResourceDictionary> Telerik_ImageEditor_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.ImageEditor(Telerik_Buttons_Styles.Value, Telerik_Toolbar_Styles.Value);
        });

        /// <summary>
        /// Editor and Entry take it, and PdfViewer and PromptInput reach it through Entry.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Telerik_InputView_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.InputView();
        });

        static readonly Lazy<ResourceDictionary> Telerik_LinearProgressBar_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.LinearProgressBar();
        });

        static readonly Lazy<ResourceDictionary> Telerik_NavigationView_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.NavigationView();
        });

        static readonly Lazy<ResourceDictionary> Telerik_NumericInput_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.NumericInput(Telerik_Buttons_Styles.Value);
        });

        /// <summary>
        /// Builds three dependencies first: BusyIndicator, Entry (with InputView) and Toolbar.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Telerik_PdfViewer_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.PdfViewer(Telerik_BusyIndicator_Styles.Value, Telerik_Entry_Styles.Value, Telerik_Toolbar_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Telerik_Pickers_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.Pickers(Telerik_Buttons_Styles.Value);
        });

        /// <summary>
        /// Takes both Buttons and Entry, whereas the Platform PromptInput takes only Entry.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Telerik_PromptInput_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.PromptInput(Telerik_Buttons_Styles.Value, Telerik_Entry_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Telerik_Rating_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.Rating();
        });

        static readonly Lazy<ResourceDictionary> Telerik_RichTextEditor_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.RichTextEditor(Telerik_Buttons_Styles.Value, Telerik_Toolbar_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Telerik_Scheduler_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.Scheduler(Telerik_Buttons_Styles.Value);
        });

        static readonly Lazy<ResourceDictionary> Telerik_SegmentedControl_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.SegmentedControl();
        });

        static readonly Lazy<ResourceDictionary> Telerik_SignaturePad_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.SignaturePad();
        });

        static readonly Lazy<ResourceDictionary> Telerik_Skeleton_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.Skeleton();
        });

        static readonly Lazy<ResourceDictionary> Telerik_Sliders_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.Sliders();
        });

        static readonly Lazy<ResourceDictionary> Telerik_SlideView_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.SlideView();
        });

        static readonly Lazy<ResourceDictionary> Telerik_SpeechToTextButton_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.SpeechToTextButton();
        });

        static readonly Lazy<ResourceDictionary> Telerik_TabView_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.TabView();
        });

        /// <summary>
        /// Takes no dictionaries, so the Telerik ImageEditor and RichTextEditor, which receive it
        /// together with Buttons, pull in nothing beyond those two.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Telerik_Toolbar_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.Toolbar();
        });

        /// <summary>
        /// Forcing it builds DataGrid together with Buttons, CollectionView and SegmentedControl if
        /// they are not cached yet.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Telerik_TreeDataGrid_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.TreeDataGrid(Telerik_DataGrid_Styles.Value);
        });

        /// <summary>
        /// TreeView takes the CheckBox dictionary, which is the same instance that
        /// MergeThemeResources merges separately.
        /// </summary>
        static readonly Lazy<ResourceDictionary> Telerik_TreeView_Styles = new Lazy<ResourceDictionary>(
        () => {
            return new Telerik.Theming.Telerik.Styles.TreeView(Telerik_CheckBox_Styles.Value);
        });
    }
}
