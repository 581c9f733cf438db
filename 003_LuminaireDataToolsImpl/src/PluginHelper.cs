/*
 * Provides a shared helper that asks its IDcfFramework for registered Ralneren client ids and maps
 * known variants of manufacturer names onto one uppercase spelling. DefaultInstance wraps
 * DcfFramework.DefaultInstance without owning it. The internal parameterless constructor creates
 * and owns a private framework. An owned framework is disposed through either Dispose or the
 * finalizer.
 */
namespace LuminaireDataTools.Impl
{
    using System;
    using System.Threading;
    using Abstracts;
    using DcfCommunication;
    using DcfCommunication.Abstracts;
    using Dial.Communication.Net.FlagTypes;

    public sealed class PluginHelper : IPluginHelper, IDisposable
    {
        /// <summary>
        /// Guards first creation of the shared instance, so at most one thread runs the creation
        /// step at a time.
        /// </summary>
        private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
        private readonly IDcfFramework _framework;
        /// <summary>
        /// True only when this helper created the framework itself. Shared or injected frameworks
        /// are left for their owner to dispose.
        /// </summary>
        private readonly bool _shouldDispose;
        private bool _disposed;
        private static IPluginHelper? instance;

        public static IPluginHelper DefaultInstance
        {
            get
            {
                // Once the instance exists, it is returned without taking the semaphore. The
                // second null check inside the lock stops two racing callers from each building
                // one.
                if (instance is not null)
                {
                    return instance;
                }

                try
                {
                    DefaultInstanceLock.Wait();

                    return instance ?? (instance = new PluginHelper(DcfFramework.DefaultInstance));
                }
                finally
                {
                    DefaultInstanceLock.Release();
                }
            }
        }

        internal PluginHelper()
            : this(new DcfFramework())
        {
            // Runs after the chained constructor has set the flag to false, so the framework
            // created there ends up owned.
            this._shouldDispose = true;
        }

        public PluginHelper(IDcfFramework framework)
        {
            this._framework = framework;
            this._shouldDispose = false;
        }

        /// <summary>
        /// Checks whether Ralneren clients are registered.
        /// </summary>
        /// <returns>Returns if Ralneren is still running and can receive data items.</returns>
        public bool IsRalnerenRunning()
        {
            string[]? ralnerenIds = this._framework.GetRalnerenClientIds();
            // A null id array and an empty one both mean no client is registered, and both yield
            // false.
            return ralnerenIds != null && ralnerenIds.Length != 0;
        }

        /// <summary>
        /// Corrects the manufacturer name according to requirements.
        /// </summary>
        /// <param name="name">The name to check for corrections.</param>
        /// <returns>Returns the correct name of the manufacturer.</returns>
        public string GetCorrectManufacturerName(string name)
        {
            // Uppercasing makes the match case-insensitive, and null becomes an empty string.
            // Spaces are not trimmed, so "Zumtobel Staff" maps to "ZUMTOBEL", but "Zumtobel Staff
            // " falls through to the default.
            name = name?.ToUpperInvariant() ?? string.Empty;

            switch (name)
            {
                case "SIEMENS":
                    return "SITECO";
                case "ZUMTOBELSTAFF":
                case "STAFF":
                case "ZUMTOBEL STAFF":
                case "ZUMTOBEL LIGHTING":
                    return "ZUMTOBEL";
                case "THORN LIGHTING":
                case "JAKOBSSON":
                case "THORN LIGHTING LIMITED":
                    return "THORN";
                case "LUXXTRA":
                    return "HOFFMEISTER";
                case "OSRAM GMBH":
                case "OSRAM LEUCHTEN GMBH":
                    return "OSRAM";
                case "PHILIPSAEG":
                case "PHILIPS AEG":
                case "AEG":
                case "PHILIPS LEUCHTEN":
                    return "PHILIPSLEUCHTEN";
                case "LENNEPER LEUCHTEN":
                    return "LENNEPER";
                case "LIGHTRONICS B.V.":
                    return "LIGHTRONICS";
                case "PILUX & DANPEX":
                case "PILUXDANPEX":
                case "PILUX& DANPEX S.A.":
                    return "P&D";
                case "FIBERSTAR":
                    return "FIBERSTARS";
                case "SPITTLER LICHTTECHNIK":
                    return "SPITTLER";
                case "SIMON LIGHTING":
                    return "SIMONLIGHTING";
                case "ELEKTROSKANDIA":
                case "ELEKTROSKANDIA SE":
                    return "ELEKTROSKANDIA_SE";
                default:
                    // Unmatched names are returned in their uppercased form, so "abc" becomes
                    // "ABC".
                    return name;
            }
        }

        /// <summary>
        /// Disposes underlying resources.
        /// </summary>
        private void DisposeFramework()
        {
            if (_disposed)
            {
                return;
            }

            // Set before disposing, so repeated calls from Dispose and the finalizer release the
            // framework at most once.
            _disposed = true;

            if (this._shouldDispose)
            {
                this._framework.Dispose();
            }
        }

        /// <summary>
        /// Disposes the <see cref="PluginHelper"/>.
        /// </summary>
        public void Dispose()
        {
            DisposeFramework();
            // Stops the finalizer from running after explicit disposal.
            GC.SuppressFinalize(this);
        }

#pragma warning disable CA1063 // The Dispose pattern isn't needed as there are no unmanaged resources.
        ~PluginHelper()
        {
            DisposeFramework();
        }
#pragma warning restore CA1063
    }
}
