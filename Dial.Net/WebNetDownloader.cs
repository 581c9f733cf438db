/*
 * Turns WebClient's asynchronous file download into a blocking call: it starts the download, waits
 * on an event that the completion handler sets, and returns the completion arguments. While it
 * waits, the client is kept in a field so that Cancel, called from another thread, can stop it.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading;

namespace Dial.Net
{
    /// <summary>
    /// Downloads through <see cref="WebClient"/>, so http(s):// and file:// addresses both work.
    /// </summary>
    public class WebNetDownloader : INetDownloader
    {
        WebClient _webClient;

        public event EventHandler<NetDownloaderProgressEventArgs> DownloadProgressChanged;

        public AsyncCompletedEventArgs DownloadFile(string address, string fileName, object optional)
        {
            AsyncCompletedEventArgs result = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            using (WebClient webClient = new WebClient())
            {
                // With 512 of 2048 bytes received the percentage is 25, and Math.Min keeps it at
                // 100 or below.
                webClient.DownloadProgressChanged += (sender, e) =>
                {
                    // The total is -1 when the server does not send a length.
                    int percentage = e.TotalBytesToReceive > 0 ? (int)Math.Min(100, e.BytesReceived * 100 / e.TotalBytesToReceive) : 0;
                    DownloadProgressChanged?.Invoke(this, new NetDownloaderProgressEventArgs(percentage, e.BytesReceived, e.TotalBytesToReceive, optional));
                };
                webClient.DownloadFileCompleted += (sender, e) =>
                {
                    result = e;
                    done.Set();
                };

                try
                {
                    webClient.DownloadFileAsync(new Uri(address), fileName, optional);
                }
                catch (Exception exception)
                {
                    // Start-up failures, such as a malformed address, are returned as an error
                    // result rather than thrown.
                    return new AsyncCompletedEventArgs(exception, false, optional);
                }

                _webClient = webClient;
                done.WaitOne();
                _webClient = null;
            }

            return result;
        }

        public void Cancel()
        {
            // This does nothing when no download is waiting; otherwise the completion arrives with
            // Cancelled set and ends the wait.
            _webClient?.CancelAsync();
        }
    }
}
