/*
 * Numbered stages of a download-then-extract run, which the downloader reports to its listeners;
 * each value fits in one byte.
 */
namespace Perfect.UpdateOnline.Process
{
    public enum DownloaderState : byte
    {
        NeedToPrepare = 0,
        Preparing = 1,
        WaitingForReconnect = 2,
        Prepared = 3,
        StartWork = 4,
        Working = 5,
        Pausing = 6,
        Paused = 7,
        Ended = 8,
        EndedWithError = 9,
        PrepareExtract = 10,
        Extracting = 11,
        EndExtract = 12,
    }
}
