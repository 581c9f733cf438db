using System;
using System.ComponentModel;

namespace Dial.Net
{
    /// <summary>
    /// Downloads one file at a time. A class implementing it is chosen by name (see
    /// <see cref="NetDownloaderType"/>) and created through its parameterless constructor.
    /// </summary>
    public interface INetDownloader
    {
        event EventHandler<NetDownloaderProgressEventArgs> DownloadProgressChanged;

        /// <summary>
        /// Downloads <paramref name="address"/> into <paramref name="fileName"/> and returns when it
        /// is done. A failure or a cancellation is reported in the result, not thrown.
        /// </summary>
        AsyncCompletedEventArgs DownloadFile(string address, string fileName, object optional);

        void Cancel();
    }
}
