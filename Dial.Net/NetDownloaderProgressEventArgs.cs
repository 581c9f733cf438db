/*
 * Immutable progress report for one download, carrying the caller's optional object alongside the
 * counts.
 */
using Dial.Common;

namespace Dial.Net
{
    public class NetDownloaderProgressEventArgs : OptionalEventArgs
    {
        public NetDownloaderProgressEventArgs(int progressPercentage, long bytesReceived, long totalBytesToReceive, object optional)
            : base(optional)
        {
            ProgressPercentage = progressPercentage;
            BytesReceived = bytesReceived;
            TotalBytesToReceive = totalBytesToReceive;
        }

        /// <summary>
        /// 0 to 100.
        /// </summary>
        public int ProgressPercentage { get; }

        public long BytesReceived { get; }

        /// <summary>
        /// WebNetDownloader passes the client's total unchanged, so it can be -1 when the length is
        /// unknown.
        /// </summary>
        public long TotalBytesToReceive { get; }
    }
}
