using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Dial.Net;

namespace Dial.Catalogues.Update
{
    /// <summary>
    /// What the catalogue and the database update managers share: the update runs on a thread of
    /// its own and reports through events raised on that thread; a request event is declined by
    /// calling <see cref="Cancel"/> from its handler.
    /// </summary>
    public abstract class CatalogueUpdateManagerBase
    {
        volatile bool _cancelled;
        INetDownloader _downloader;
        readonly List<string> _downloadedFiles = new List<string>();

        protected CatalogueUpdateManagerBase(CatalogueExecutableInformation catalogueExecutable, string catalogueUpdatePath)
        {
            CatalogueExecutable = catalogueExecutable;
            CatalogueUpdatePath = catalogueUpdatePath;
        }

        public event EventHandler<EventArgs> Starting;
        public event EventHandler<FinishEventArgs> Finished;
        public event EventHandler<AbortEventArgs> Aborted;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<CatalogueEventArgs> CatalogueClosing;
        public event EventHandler<CatalogueEventArgs> CatalogueClosed;
        public event EventHandler<CatalogueEventArgs> CatalogueStarting;
        public event EventHandler<CatalogueEventArgs> CatalogueStarted;

        public CatalogueExecutableInformation CatalogueExecutable { get; }

        /// <summary>
        /// The folder the downloads go to.
        /// </summary>
        public string CatalogueUpdatePath { get; }

        /// <summary>
        /// A class implementing <see cref="INetDownloader"/>.
        /// </summary>
        public Type DownloaderType { get; set; } = NetDownloaderType.Default;

        /// <summary>
        /// How often a failed download is tried again.
        /// </summary>
        public int MaxRetries { get; set; }

        public void StartUpdate()
        {
            _cancelled = false;
            new Thread(Run) { IsBackground = true }.Start();
        }

        public void Cancel()
        {
            _cancelled = true;
            _downloader?.Cancel();
        }

        /// <summary>
        /// Deletes what this manager has downloaded.
        /// </summary>
        public void CleanUp()
        {
            foreach (string fileName in _downloadedFiles)
            {
                if (File.Exists(fileName)) File.Delete(fileName);
            }
            _downloadedFiles.Clear();
        }

        protected abstract void Update();

        void Run()
        {
            try
            {
                Starting?.Invoke(this, EventArgs.Empty);
                Update();
            }
            catch (Exception exception)
            {
                Fail(exception.Message, exception);
            }
        }

        protected void Finish(string message)
        {
            Finished?.Invoke(this, new FinishEventArgs(FinishStatus.Succeeded, message));
        }

        protected void Fail(string message, Exception exception)
        {
            Error?.Invoke(this, new ErrorEventArgs(message, exception));
            Finished?.Invoke(this, new FinishEventArgs(FinishStatus.Failed, message));
        }

        protected void Abort(string message)
        {
            Aborted?.Invoke(this, new AbortEventArgs(message));
        }

        /// <summary>
        /// Raises a request event; false when its handler declined.
        /// </summary>
        protected bool Request(EventHandler<RequestEventArgs> request, object optional)
        {
            request?.Invoke(this, new RequestEventArgs(optional));
            return !_cancelled;
        }

        protected void Raise(EventHandler<CatalogueEventArgs> handler, string message)
        {
            handler?.Invoke(this, new CatalogueEventArgs(message));
        }

        /// <summary>
        /// Downloads into <see cref="CatalogueUpdatePath"/>, trying again up to
        /// <see cref="MaxRetries"/> times, and returns the last attempt's result.
        /// </summary>
        protected AsyncCompletedEventArgs Download(string url, object optional, EventHandler<NetDownloaderProgressEventArgs> progressChanged, out string fileName)
        {
            Directory.CreateDirectory(CatalogueUpdatePath);
            fileName = Path.Combine(CatalogueUpdatePath, Path.GetFileName(url));
            _downloadedFiles.Add(fileName);

            AsyncCompletedEventArgs result = null;
            for (int attempt = 0; attempt <= MaxRetries && !_cancelled; attempt++)
            {
                INetDownloader downloader = (INetDownloader)Activator.CreateInstance(DownloaderType);
                downloader.DownloadProgressChanged += (sender, e) => progressChanged?.Invoke(this, e);
                _downloader = downloader;
                result = downloader.DownloadFile(url, fileName, optional);
                _downloader = null;
                if (result.Error == null && !result.Cancelled) break;
            }

            return result ?? new AsyncCompletedEventArgs(null, true, optional);
        }

        protected void CloseCatalogue()
        {
            Raise(CatalogueClosing, "Closing the catalogue ...");
            ProcessTools.Close(CatalogueExecutable.ProcessName);
            Raise(CatalogueClosed, "The catalogue is closed.");
        }

        protected void StartCatalogue()
        {
            Raise(CatalogueStarting, "Starting the catalogue ...");
            CatalogueExecutable.Start();
            Raise(CatalogueStarted, "The catalogue is started.");
        }
    }
}
