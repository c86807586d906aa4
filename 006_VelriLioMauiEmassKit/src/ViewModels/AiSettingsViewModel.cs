/*
 * Backs the AI settings screen: it edits and saves an LLM connection, switches AI features on or
 * off, sends a test prompt, edits a prompt library and maps each auto-fill field to a prompt. Form
 * values go through BuildSettings into AiSettings for saving and into LlmService.Connect, while
 * IsBusy and IsConnected decide when the two async commands can run. Prompt edits go to
 * AiPromptStore, whose PromptsChanged event rebuilds the picker names and the field bindings. A
 * flag held during that rebuild keeps picker resets from being saved as the user's choice.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelriLio.Maui.EmassKit.Ai;

namespace VelriLio.Maui.EmassKit.ViewModels;

public partial class AiSettingsViewModel : ObservableObject
{
    /// <summary>
    /// Holds the live connection and the AiEnabled switch; the view model mirrors both into its own
    /// properties.
    /// </summary>
    private readonly LlmService _llm;
    private readonly AiPromptStore _promptStore;
    /// <summary>
    /// Stores the connection and the field-to-prompt mapping; the API key is read and written
    /// through its static methods instead.
    /// </summary>
    private readonly AiSettings _settings;

    // ---- AI features -------------------------------------------------

    [ObservableProperty] private bool _aiEnabled;

    // ---- Connection --------------------------------------------------

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedProvider))]
    [NotifyPropertyChangedFor(nameof(IsEndpointVisible))]
    [NotifyPropertyChangedFor(nameof(IsApiKeyVisible))]
    [NotifyPropertyChangedFor(nameof(EgressWarning))]
    private int _selectedProviderIndex;

    [ObservableProperty] private string _endpoint = string.Empty;
    [ObservableProperty] private string _apiKey = string.Empty;
    [ObservableProperty] private string _modelId = string.Empty;

    /// <summary>
    /// Re-evaluates both commands' CanExecute, so their buttons disable for the length of any call.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConnectCommand))]
    [NotifyCanExecuteChangedFor(nameof(SendTestPromptCommand))]
    private bool _isBusy;

    /// <summary>
    /// Only the test prompt depends on this; Connect stays available whether or not a connection
    /// exists.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SendTestPromptCommand))]
    private bool _isConnected;

    [ObservableProperty] private string _testPrompt = "Hello, are you there?";
    [ObservableProperty] private string _testResponse = string.Empty;
    [ObservableProperty] private string _statusMessage = string.Empty;

    // ---- Prompt library ----------------------------------------------

    [ObservableProperty] private AiPrompt? _selectedPrompt;
    [ObservableProperty] private string _editName = string.Empty;
    [ObservableProperty] private string _editTemplate = string.Empty;
    [ObservableProperty] private string _promptEditorHeader = "New prompt";
    /// <summary>
    /// Id of the prompt open in the editor; null makes SavePrompt create a new prompt with a fresh
    /// id.
    /// </summary>
    private string? _editingId;

    // ---- Fields to auto-fill -----------------------------------------

    public ObservableCollection<AiFieldPromptBinding> FieldPrompts { get; } = new();

    /// <summary>
    /// Bindings are matched back to prompts by name, so two prompts sharing a name resolve to the
    /// first one in the store.
    /// </summary>
    public ObservableCollection<string> PromptNames { get; } = new();

    /// <summary>True while the lists are rebuilt, when the pickers drop their choice as their names go.</summary>
    private bool _refreshingFieldPrompts;

    // ------------------------------------------------------------------

    public AiSettingsViewModel(LlmService llm, AiPromptStore promptStore, AiSettings settings)
    {
        _llm = llm;
        _promptStore = promptStore;
        _settings = settings;

        // The backing fields are set directly so OnAiEnabledChanged does not run during
        // construction and write back to the service or set a status message.
        _aiEnabled = _llm.AiEnabled;
        _isConnected = _llm.IsConnected;

        // LoadConnection is async void, so the constructor returns before the saved API key has
        // loaded; ApiKey fills in later.
        LoadConnection();
        RefreshFieldPrompts();

        // The handler captures this view model, so the store keeps it referenced for as long as
        // the subscription exists.
        _promptStore.PromptsChanged += (_, _) => RefreshFieldPrompts();
    }

    partial void OnAiEnabledChanged(bool value)
    {
        _llm.AiEnabled = value;
        if (!value)
        {
            // Only the view model's flag is cleared, which disables the test prompt command; the
            // service's own IsConnected is not changed here.
            IsConnected = false;
            StatusMessage = "AI features are off. Nothing is sent anywhere.";
        }
        else
        {
            StatusMessage = IsConnected
                ? "AI features enabled."
                : "AI features enabled — use Connect & Save below. The app reconnects at startup from then on.";
        }
    }

    // ------------------------------------------------------------------
    // Provider / connection
    // ------------------------------------------------------------------

    public static string[] ProviderNames { get; } = Enum.GetNames<LlmProvider>();

    /// <summary>
    /// The picker index is cast straight to the enum, so position N selects the provider whose
    /// underlying value is N.
    /// </summary>
    public LlmProvider SelectedProvider => (LlmProvider)SelectedProviderIndex;

    /// <summary>
    /// Only Ollama and Azure OpenAI show the endpoint; for every other provider ConnectAsync skips
    /// the endpoint check.
    /// </summary>
    public bool IsEndpointVisible
    {
        get
        {
            switch (SelectedProvider)
            {
                case LlmProvider.Ollama:
                case LlmProvider.AzureOpenAI:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Ollama is the one provider without a key field, so ConnectAsync does not require a key for
    /// it.
    /// </summary>
    public bool IsApiKeyVisible => SelectedProvider != LlmProvider.Ollama;

    /// <summary>
    /// The default arm covers any provider not listed above, so it supplies the OpenAI text.
    /// </summary>
    public string EgressWarning => SelectedProvider switch
    {
        LlmProvider.Ollama
            => "Ollama runs where you point it. With a local or on-network endpoint, POA&M text stays inside your environment.",
        LlmProvider.AzureOpenAI
            => "POA&M text — system names, hostnames and vulnerability detail — is sent to your Azure OpenAI deployment. Confirm the deployment is approved for this data.",
        LlmProvider.Claude
            => "POA&M text — system names, hostnames and vulnerability detail — is sent to Anthropic. Confirm this is approved for your data before enabling.",
        _
            => "POA&M text — system names, hostnames and vulnerability detail — is sent to OpenAI. Confirm this is approved for your data before enabling.",
    };

    [RelayCommand(CanExecute = nameof(CanConnect))]
    private async Task ConnectAsync()
    {
        try
        {
            IsBusy = true;
            StatusMessage = "Connecting…";

            var settings = BuildSettings();
            // Checks run as model, then key, then endpoint, and the first failure wins. For
            // example, Ollama with a blank model and a blank endpoint reports only the missing
            // model. Each early return is inside the try, so finally still clears IsBusy.
            if (string.IsNullOrWhiteSpace(settings.ModelId))
            {
                StatusMessage = "Model / deployment name is required.";
                return;
            }
            if (IsApiKeyVisible && string.IsNullOrWhiteSpace(settings.ApiKey))
            {
                StatusMessage = "API key is required for this provider.";
                return;
            }
            if (IsEndpointVisible && string.IsNullOrWhiteSpace(settings.Endpoint))
            {
                StatusMessage = "Endpoint URL is required for this provider.";
                return;
            }

            // Settings and key are saved before Connect runs, so they persist even if Connect
            // throws; the catch then marks the view model as disconnected.
            _settings.SaveConnection(settings);
            await AiSettings.SaveApiKeyAsync(settings.ApiKey);

            _llm.Connect(settings);

            IsConnected = true;
            StatusMessage = "Connected.";
        }
        catch (Exception ex)
        {
            IsConnected = false;
            StatusMessage = $"Connection failed: {ex.GetType().Name}: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private bool CanConnect() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanSendTestPrompt))]
    private async Task SendTestPromptAsync()
    {
        try
        {
            IsBusy = true;
            // Cleared first so an earlier answer is not left on screen if this send fails.
            TestResponse = string.Empty;
            StatusMessage = "Sending…";

            var response = await _llm.SendPromptAsync(TestPrompt);
            TestResponse = response;
            StatusMessage = "Response received.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error: {ex.GetType().Name}: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private bool CanSendTestPrompt() => !IsBusy && IsConnected;

    /// <summary>
    /// Builds trimmed copies of the form values; the form fields themselves keep whatever the user
    /// typed.
    /// </summary>
    private LlmConnectionSettings BuildSettings() => new()
    {
        Provider = SelectedProvider,
        Endpoint = Endpoint.Trim(),
        ApiKey = ApiKey.Trim(),
        ModelId = ModelId.Trim(),
    };

    /// <summary>
    /// Any failure while loading is swallowed, and the form keeps whatever values were already set
    /// before the exception.
    /// </summary>
    private async void LoadConnection()
    {
        try
        {
            var current = _settings.LoadConnection();

            // Setting the index through the property raises the change notices for the provider,
            // visibility and warning properties.
            SelectedProviderIndex = (int)current.Provider;
            Endpoint = current.Endpoint;
            ModelId = current.ModelId;
            ApiKey = await AiSettings.LoadApiKeyAsync();

            // Came back already configured from an earlier run — carry on.
            IsConnected = _llm.IsConnected;
            if (IsConnected)
            {
                StatusMessage = "Connected.";
            }
        }
        catch
        {
        }
    }

    // ------------------------------------------------------------------
    // Prompt library
    // ------------------------------------------------------------------

    public ObservableCollection<AiPrompt> Prompts => _promptStore.Prompts;

    /// <summary>
    /// Built once from the renderer's token names; tokens A and B would give "Placeholders: {A},
    /// {B}".
    /// </summary>
    public static string TokenHelp { get; } =
        "Placeholders: " + string.Join(", ", PoamPromptRenderer.TokenNames.Select(t => "{" + t + "}"));

    [RelayCommand]
    private void NewPrompt()
    {
        // Clearing the selection calls OnSelectedPromptChanged with null, which returns early, so
        // the editor fields are reset here instead.
        SelectedPrompt = null;
        _editingId = null;
        EditName = string.Empty;
        EditTemplate = string.Empty;
        PromptEditorHeader = "New prompt";
    }

    [RelayCommand]
    private void SavePrompt()
    {
        if (string.IsNullOrWhiteSpace(EditName) || string.IsNullOrWhiteSpace(EditTemplate))
        {
            StatusMessage = "A prompt needs both a name and prompt text.";
            return;
        }

        var prompt = new AiPrompt
        {
            Id = _editingId ?? Guid.NewGuid().ToString("N"),
            Name = EditName.Trim(),
            Template = EditTemplate,
            IsBuiltIn = _editingId is "builtin-impact-description" or "builtin-milestone-description",
        };

        _promptStore.AddOrUpdate(prompt);
        // Later saves therefore update this same prompt instead of adding another.
        _editingId = prompt.Id;
        PromptEditorHeader = "Editing: " + prompt.Name;
        StatusMessage = $"Prompt \"{prompt.Name}\" saved.";
    }

    [RelayCommand]
    private void DeletePrompt(AiPrompt? prompt)
    {
        if (prompt == null)
        {
            return;
        }

        _promptStore.Delete(prompt.Id);
        // Resets the editor if the deleted prompt is the one open in it.
        if (_editingId == prompt.Id)
        {
            NewPrompt();
        }

        StatusMessage = $"Prompt \"{prompt.Name}\" deleted.";
    }

    [RelayCommand]
    private void RestoreDefaultPrompts()
    {
        _promptStore.RestoreDefaults();
        StatusMessage = "Built-in prompts restored.";
    }

    partial void OnSelectedPromptChanged(AiPrompt? value)
    {
        if (value == null)
        {
            return;
        }

        // Loads the chosen prompt into the editor so that a later save updates it by id.
        _editingId = value.Id;
        EditName = value.Name;
        EditTemplate = value.Template;
        PromptEditorHeader = "Editing: " + value.Name;
    }

    // ------------------------------------------------------------------
    // Fields to auto-fill
    // ------------------------------------------------------------------

    private void RefreshFieldPrompts()
    {
        // The flag covers the whole rebuild, and finally clears it even if the rebuild throws.
        _refreshingFieldPrompts = true;
        try
        {
            RebuildFieldPrompts();
        }
        finally
        {
            _refreshingFieldPrompts = false;
        }
    }

    private void RebuildFieldPrompts()
    {
        // Names are filled before the bindings are created, so each picker already has its options
        // when it gets its first name.
        PromptNames.Clear();
        foreach (var prompt in _promptStore.Prompts)
        {
            PromptNames.Add(prompt.Name);
        }

        FieldPrompts.Clear();
        foreach (var (key, label) in AiFields.All)
        {
            var boundId = _settings.GetFieldPromptId(key);
            // When no id is saved, or the saved id names a deleted prompt, the binding starts with
            // a null name and its picker shows no choice.
            var bound = _promptStore.FindById(boundId);
            FieldPrompts.Add(new AiFieldPromptBinding(key, label, bound?.Name, OnFieldPromptChanged));
        }
    }

    private void OnFieldPromptChanged(AiFieldPromptBinding binding)
    {
        // A picker whose names are being rebuilt clears its choice; that is not the user's pick.
        if (_refreshingFieldPrompts)
        {
            return;
        }

        // Looks the prompt up by its display name; no match, as when a picker is cleared, saves
        // null and unbinds the field.
        var match = _promptStore.Prompts.FirstOrDefault(p => p.Name == binding.PromptName);
        _settings.SetFieldPromptId(binding.FieldKey, match?.Id);
    }
}
