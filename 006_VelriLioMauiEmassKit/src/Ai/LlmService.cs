using System;
using System.ClientModel;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.AI;
using OpenAI;
using Azure.AI.OpenAI;

namespace VelriLio.Maui.EmassKit.Ai;

/// <summary>
/// One slot for the model connection, supplied to every page that has a capability to fill.
///
/// App-scoped, NOT per-page. Two reasons:
///
///   - The connection must survive navigation — set up once on the AI tab, used again later
///     from a different page without re-entering the key/endpoint/model.
///   - It gives the per-field drafting work (PoamAiFill) a single source of truth for "is a
///     model connected?" instead of each button probing for itself.
///
/// The chat backend is Microsoft.Extensions.AI's IChatClient; every provider is reached
/// through the OpenAI client (Claude via its OpenAI-compatible endpoint).
/// </summary>
public class LlmService : IDisposable
{
    private readonly AiSettings _settings;
    private IChatClient? _chatClient;

    public LlmService(AiSettings settings)
    {
        _settings = settings;
    }

    public bool IsConnected => _chatClient is not null;

    /// <summary>The master switch for the AI capability. Turning it off tears the connection down
    /// so no caller holds a live client after the user has disabled AI; turning it back on does
    /// NOT reconnect — the user reconnects from the AI tab.</summary>
    public bool AiEnabled
    {
        get => _settings.Enabled;
        set
        {
            _settings.Enabled = value;
            // Enabling only raises StateChanged so ready-state bindings re-evaluate; it does not
            // reconnect.
            if (!value) Disconnect();
            else RaiseStateChanged();
        }
    }

    /// <summary>What a consumer should actually bind to: capability on AND a model connected. Virtual
    /// so tests can drive the ready state deterministically.</summary>
    public virtual bool IsReady => AiEnabled && IsConnected;

    public event EventHandler? StateChanged;

    /// <summary>Replaces the current client with one built from <paramref name="settings"/> — the ApiKey is NOT saved here (AiSettings.SaveApiKeyAsync does that separately).</summary>
    public void Connect(LlmConnectionSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // The new client is built before the old one is disposed; if building throws, the slot
        // keeps the old, still-live client.
        var client = CreateChatClient(settings);
        _chatClient?.Dispose();
        _chatClient = client;
        RaiseStateChanged();
    }

    public void Disconnect()
    {
        _chatClient?.Dispose();
        _chatClient = null;
        RaiseStateChanged();
    }

    /// <summary>Sends a prompt and returns the model's reply — throws if Connect() was never called.</summary>
    public virtual async Task<string> SendPromptAsync(string prompt, CancellationToken cancellationToken = default)
    {
        if (_chatClient is null)
        {
            throw new InvalidOperationException("No LLM connection configured. Open the AI tab and connect first.");
        }

        var response = await _chatClient.GetResponseAsync(prompt, cancellationToken: cancellationToken);
        return response.Text;
    }

    /// <summary>Reconnects from the last persisted settings — non-secret ones (Preferences) plus the ApiKey from SecureStorage. Returns false (doesn't throw) on any failure.</summary>
    public async Task<bool> TryAutoConnectAsync()
    {
        try
        {
            // Checked first so a disabled capability never reads the key from SecureStorage.
            if (!AiEnabled) return false; // capability is off — never reach for the saved connection
            var settings = _settings.LoadConnection();
            // ModelId is the "configured" marker; an empty API key still connects and only fails
            // when a prompt is sent.
            if (string.IsNullOrWhiteSpace(settings.ModelId)) return false; // nothing configured yet
            settings.ApiKey = await AiSettings.LoadApiKeyAsync();
            Connect(settings);
            return true;
        }
        catch
        {
            // Invalid endpoints, such as an empty Azure or Ollama endpoint that fails to become a
            // Uri, end up here as false.
            return false;
        }
    }
    public void Dispose()
    {
        _chatClient?.Dispose();
        _chatClient = null;
        GC.SuppressFinalize(this);
    }

    private void RaiseStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);

    private static IChatClient CreateChatClient(LlmConnectionSettings settings) => settings.Provider switch
    {
        LlmProvider.OpenAI => new OpenAIClient(new ApiKeyCredential(settings.ApiKey)).GetChatClient(settings.ModelId).AsIChatClient(),
        LlmProvider.AzureOpenAI => new AzureOpenAIClient(new Uri(settings.Endpoint), new ApiKeyCredential(settings.ApiKey)).GetChatClient(settings.ModelId).AsIChatClient(),
        LlmProvider.Ollama => new OpenAIClient(new ApiKeyCredential("ollama"), new OpenAIClientOptions { Endpoint = new Uri(settings.Endpoint.TrimEnd('/') + "/v1/") }).GetChatClient(settings.ModelId).AsIChatClient(),
        // Claude via its OpenAI-compatible endpoint.
        LlmProvider.Claude => new OpenAIClient(new ApiKeyCredential(settings.ApiKey), new OpenAIClientOptions { Endpoint = new Uri("https://api.anthropic.com/v1/") }).GetChatClient(settings.ModelId).AsIChatClient(),
        _ => throw new NotSupportedException($"Provider '{settings.Provider}' is not supported."),
    };
}
