// Stand-in for an OpenAI-compatible chat-completions server (what the kit's Ollama provider calls), on 127.0.0.1.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ChatServer;

/// <summary>
/// Answers POST .../chat/completions (Ollama's and OpenAI's /v1/chat/completions, Azure's
/// /openai/deployments/{model}/chat/completions) with a chat.completion whose text is drafted from
/// the last user message it received. Every request is kept in <see cref="Requests"/>.
/// </summary>
public sealed class ChatCompletionsServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly CancellationTokenSource _stop = new();

    /// <summary>The base address to set as the provider's endpoint, e.g. http://127.0.0.1:5123.</summary>
    public string Endpoint { get; }

    /// <summary>Each request's path and body, in arrival order.</summary>
    public List<(string Path, string Body)> Requests { get; } = new();

    private ChatCompletionsServer(int port)
    {
        Endpoint = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Endpoint + "/");
    }

    /// <summary>Starts on a free loopback port (or <paramref name="port"/>).</summary>
    public static ChatCompletionsServer Start(int port = 0)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        var server = new ChatCompletionsServer(port);
        server._listener.Start();
        _ = server.LoopAsync();
        return server;
    }

    private async Task LoopAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) when (_stop.IsCancellationRequested) { return; }
            catch (HttpListenerException) { return; }
            _ = Task.Run(() => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        try
        {
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string path = request.Url?.AbsolutePath ?? "";
            lock (Requests) Requests.Add((path, body));

            if (request.HttpMethod != "POST" || !path.EndsWith("/chat/completions", StringComparison.Ordinal))
            {
                Write(response, 404, new JsonObject { ["error"] = new JsonObject { ["message"] = $"No route for {request.HttpMethod} {path}" } });
                return;
            }

            var json = JsonNode.Parse(body)!;
            string model = (string?)json["model"] ?? "";
            string prompt = json["messages"]!.AsArray()
                .LastOrDefault(m => (string?)m?["role"] == "user")?["content"] switch
            {
                JsonValue v => (string?)v ?? "",
                JsonArray parts => string.Concat(parts.Select(p => (string?)p?["text"])),
                _ => "",
            };
            string text = Draft(prompt);
            Write(response, 200, new JsonObject
            {
                ["id"] = "chatcmpl-" + Requests.Count,
                ["object"] = "chat.completion",
                ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["model"] = model,
                ["choices"] = new JsonArray(new JsonObject
                {
                    ["index"] = 0,
                    ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = text },
                    ["finish_reason"] = "stop",
                }),
                ["usage"] = new JsonObject
                {
                    ["prompt_tokens"] = Words(prompt).Length,
                    ["completion_tokens"] = Words(text).Length,
                    ["total_tokens"] = Words(prompt).Length + Words(text).Length,
                },
            });
        }
        catch (Exception ex)
        {
            Write(response, 400, new JsonObject { ["error"] = new JsonObject { ["message"] = ex.Message } });
        }
    }

    /// <summary>
    /// A reply made from the prompt alone: its last non-blank line (the instruction, as prompts
    /// end) and the words the prompt uses most, so a different prompt gives a different answer.
    /// </summary>
    public static string Draft(string prompt)
    {
        var lines = prompt.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        string ask = lines.Length > 0 ? lines[^1] : "(empty prompt)";
        var topics = Words(prompt)
            .Where(w => w.Length > 4)
            .GroupBy(w => w, StringComparer.OrdinalIgnoreCase)
            .OrderByDescending(g => g.Count()).ThenBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
            .Take(5).Select(g => g.Key);
        return $"Draft in answer to \"{ask}\" — covering {string.Join(", ", topics)} ({lines.Length} prompt lines).";
    }

    private static string[] Words(string text) =>
        text.Split((char[])[' ', '\n', '\r', '\t', ',', '.', ':', ';', '(', ')', '"'], StringSplitOptions.RemoveEmptyEntries);

    private static void Write(HttpListenerResponse response, int status, JsonNode payload)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(payload.ToJsonString());
        response.StatusCode = status;
        response.ContentType = "application/json";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
        response.Close();
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Close();
    }
}
