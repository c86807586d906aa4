namespace VelriLio.ReportKit.Writers;

/// <summary>
/// The one-time document setup a writer asks for before it builds a document. The flow model in
/// use reads pictures and lays out text with no fonts or image decoders to register, so there is
/// nothing to set up yet.
/// </summary>
internal static class DocumentEnvironment
{
    public static void EnsureInitialized()
    {
    }
}
