namespace VelriLio.Maui.EmassKit.Ai;

/// <summary>Everything needed to build a chat client for one provider.</summary>
public sealed class LlmConnectionSettings
{
    public LlmProvider Provider { get; set; }
    public string Endpoint { get; set; } = string.Empty;
    /// <summary>
    /// Filled only at connect time from SecureStorage; AiSettings never persists this property.
    /// </summary>
    public string ApiKey { get; set; } = string.Empty;
    public string ModelId { get; set; } = string.Empty;
}

/// <summary>The chat services the AI tab can connect to; the picker's index is the value.</summary>
public enum LlmProvider
{
    OpenAI,
    AzureOpenAI,
    Ollama,
    Claude,
}
