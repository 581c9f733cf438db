using System;

namespace Dial.Net
{
    public static class NetDownloaderType
    {
        /// <summary>
        /// The downloader used when the settings name none.
        /// </summary>
        public static Type Default { get; } = typeof(WebNetDownloader);
    }
}
