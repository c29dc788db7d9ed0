namespace TranslationChat
{
    /// <summary>
    /// TaskManager lets the state move only forward in this order, so the order is part of the
    /// close flow.
    /// </summary>
    internal enum TaskState
    {
        None,
        CreatingRoom,
        Chating,
        Chating_notHost,
        TellClosed,
        AskingDownload,
        AskingDownload_notHost,
        ChoosingDownloadOptions,
        DuringDownload,
        ChoosingOutputPath,
        Closing,
    }
}
