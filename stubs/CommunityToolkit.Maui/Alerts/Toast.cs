// Stand-in for CommunityToolkit.Maui: a toast prints its text to standard output.
namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }
}

namespace CommunityToolkit.Maui.Alerts
{
    using CommunityToolkit.Maui.Core;

    public sealed class Toast
    {
        public string Text { get; private init; } = string.Empty;
        public ToastDuration Duration { get; private init; }

        public static Toast Make(string message, ToastDuration duration = ToastDuration.Short) =>
            new() { Text = message, Duration = duration };

        public Task Show(CancellationToken cancellationToken = default)
        {
            // Prints to standard output and ignores the token, unlike the toolkit, which shows an
            // on-screen toast.
            Console.Out.WriteLine($"[toast] {Text}");
            return Task.CompletedTask;
        }
    }
}
