using System;
using System.Linq;
using System.Threading;
using DcfCommunication;
using DcfCommunication.Abstracts;
using LuminaireDataTools.Abstracts;
using UnifiedLuminaireDataTools.Abstract;

namespace LuminaireDataTools.Impl
{
    /// <summary>
    /// <see cref="IUldDispatcher"/> implementation with <see cref="IDcfFramework"/> to send given <see cref="IUldProduct"/> instances to RalneRen
    /// </summary>
    public sealed class UldDispatcher : IUldDispatcher
    {
        /// <summary>
        /// Do not use that instance therefore this is private
        /// </summary>
        private static IUldDispatcher _defaultInstance;

        /// <summary>
        /// Lock object to create <see cref="DefaultInstance"/>.
        /// </summary>
        private static readonly SemaphoreSlim DefaultInstanceLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Instance hold by <see cref="UldDispatcher"/>
        /// Can be used as all dependencies are singletons
        /// </summary>
        public static IUldDispatcher DefaultInstance
        {
            get
            {
                if (_defaultInstance != null) return _defaultInstance;
                try
                {
                    DefaultInstanceLock.Wait();
                    if (_defaultInstance != null) return _defaultInstance;

                    // Built from shared default dependencies, so _shouldDispose stays false and
                    // they are never disposed here.
                    return _defaultInstance ?? (_defaultInstance = new UldDispatcher(DcfFramework.DefaultInstance, ProductValidator.DefaultInstance));
                }
                finally
                {
                    DefaultInstanceLock.Release();
                }
            }
        }

        private readonly IDcfFramework _framework;
        private readonly IProductValidator _productValidator;
        private readonly bool _shouldDispose;


        /// <summary>
        /// Internal constructor which creates its own dependencies and disposes them with this instance.
        /// </summary>
        internal UldDispatcher() : this(new DcfFramework(), new ProductValidator())
        {
            // Runs after the chained constructor has set false, so instances built here own and
            // dispose their dependencies.
            _shouldDispose = true;
        }

        public UldDispatcher(IDcfFramework framework, IProductValidator productValidator)
        {
            _framework = framework;
            _productValidator = productValidator;
            _shouldDispose = false;
        }

        public DispatchStatus SendToProject(IUldProduct product)
        {
            // Null is checked before validation, so the validator never receives null.
            if (product == null)
            {
                return DispatchStatus.NoProduct;
            }
            if (!_productValidator.IsProductValid(product))
            {
                return DispatchStatus.InvalidProduct;
            }

            return SendWithDcf(product, "Project");
        }

        public DispatchStatus SendToDatabase(IUldProduct product)
        {
            if (product == null)
            {
                return DispatchStatus.NoProduct;
            }
            if (!_productValidator.IsProductValid(product))
            {
                return DispatchStatus.InvalidProduct;
            }

            return SendWithDcf(product, "UserDatabase");
        }

        DispatchStatus SendWithDcf(IUldProduct product, string target)
        {
            var uuids = _framework.GetRalnerenClientIds();
            // A null array and an empty array both count as no running client. The product is not
            // serialized in either case.
            if (uuids?.Length == null || uuids.Length == 0)
            {
                return DispatchStatus.RalnerenNotRunning;
            }

            var uld = product.SaveToArray();
            var message = _framework.CreateMessageForSendingUlds(uld, target);
            // One message goes to all client ids, and a single result covers them all.
            var success = _framework.SendMessage(message, uuids);

            return success ? DispatchStatus.Sent : DispatchStatus.Failed;
        }

        private void DisposeFramework()
        {
            if (!_shouldDispose) return;
            ((IDisposable)_framework).Dispose();
            _productValidator.Dispose();
        }

        public void Dispose()
        {
            DisposeFramework();
            // Stops the finalizer from disposing the dependencies a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// C#-Destructor inherited from object to avoid implicit invocation of garbage collection methods by the runtime
        /// Wrap line with DisposeFramework();
        /// </summary>
        ~UldDispatcher()
        {
            DisposeFramework();
        }
    }
}
