/*
 * Immutable event data for the update managers, each class holding only what its constructor is
 * given. Message-based types share MessageEventArgs, while those carrying an extra object derive
 * from OptionalEventArgs. Several types add nothing to their base, so a handler tells them apart
 * only by type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Dial.Common;

namespace Dial.Catalogues.Update
{
    // Event data of the update managers' events.

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class FinishEventArgs : MessageEventArgs
    {
        /// <summary>
        /// Status and message are stored as given, and neither is checked or defaulted.
        /// </summary>
        public FinishEventArgs(FinishStatus status, string message) : base(message)
        {
            Status = status;
        }

        public FinishStatus Status { get; }
    }

    public class AbortEventArgs : MessageEventArgs
    {
        public AbortEventArgs(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// <see cref="OptionalEventArgs.Optional"/> holds the exception, if there is one.
    /// </summary>
    public class ErrorEventArgs : OptionalEventArgs
    {
        /// <summary>
        /// Message is stored separately from Optional, so it is present even when no exception is
        /// passed.
        /// </summary>
        public ErrorEventArgs(string message, object optional) : base(optional)
        {
            Message = message;
        }

        public string Message { get; }
    }

    /// <summary>
    /// Asks the handler whether to go on; the handler declines by calling the manager's Cancel.
    /// </summary>
    public class RequestEventArgs : OptionalEventArgs
    {
        public RequestEventArgs(object optional) : base(optional)
        {
        }
    }

    public class CatalogueEventArgs : MessageEventArgs
    {
        public CatalogueEventArgs(string message) : base(message)
        {
        }
    }

    public class SetupEventArgs : MessageEventArgs
    {
        public SetupEventArgs(string message) : base(message)
        {
        }
    }

    public class DownloadCompletedEventArgs : OptionalEventArgs
    {
        /// <summary>
        /// StandardCatalogueUpdateManager passes the download error as the optional object, so
        /// Optional is null after a successful download; the full result, including Cancelled,
        /// stays in DownloadCompletedArgs.
        /// </summary>
        public DownloadCompletedEventArgs(AsyncCompletedEventArgs downloadCompletedArgs, object optional) : base(optional)
        {
            DownloadCompletedArgs = downloadCompletedArgs;
        }

        public AsyncCompletedEventArgs DownloadCompletedArgs { get; }
    }

    /// <summary>
    /// The type alone distinguishes this event data from its base and its sibling.
    /// </summary>
    public class DownloadUpdateIndexFileCompletedEventArgs : DownloadCompletedEventArgs
    {
        public DownloadUpdateIndexFileCompletedEventArgs(AsyncCompletedEventArgs downloadCompletedArgs, object optional) : base(downloadCompletedArgs, optional)
        {
        }
    }

    public class DownloadUpdateFileCompletedEventArgs : DownloadCompletedEventArgs
    {
        public DownloadUpdateFileCompletedEventArgs(AsyncCompletedEventArgs downloadCompletedArgs, object optional) : base(downloadCompletedArgs, optional)
        {
        }
    }

    public class ReportRelevantUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// The list reference is stored as given, so later changes to the caller's list show
        /// through RelevantUpdates.
        /// </summary>
        public ReportRelevantUpdateEventArgs(IList<CatalogueDatabaseUpdateFileInformation> relevantUpdates)
        {
            RelevantUpdates = relevantUpdates;
        }

        /// <summary>
        /// The updates newer than the database, oldest first.
        /// </summary>
        public IList<CatalogueDatabaseUpdateFileInformation> RelevantUpdates { get; }
    }
}
