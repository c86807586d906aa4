// Stand-in chat server, run alone: `dotnet run --project stubs/ChatServer [port]`; point the AI tab's Ollama endpoint at the printed address.
using ChatServer;

using var server = ChatCompletionsServer.Start(args.Length > 0 ? int.Parse(args[0]) : 11434);
Console.WriteLine($"Chat stand-in listening on {server.Endpoint} (POST /v1/chat/completions); it runs until stopped.");
await Task.Delay(Timeout.Infinite);
