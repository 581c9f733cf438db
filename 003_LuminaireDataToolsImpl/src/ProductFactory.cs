/*
 * Hands out new product-model objects from the UnifiedLuminaireDataTools implementation. It also
 * reports whether a file path or byte array is readable as SLD or ULD. DefaultInstance is created
 * lazily under a semaphore, with a fast path that skips the lock once the instance is set.
 */
namespace LuminaireDataTools.Impl
{
    using System.Threading;
    using Abstracts;
    using UnifiedLuminaireDataTools.Abstract;
    using UnifiedLuminaireDataTools.Abstract.DataItem;
    using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;
    using UnifiedLuminaireDataTools.Abstract.Photometry;
    using UnifiedLuminaireDataTools.Abstract.Sld;

    public sealed class ProductFactory : IProductFactory
    {
        private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
        private static IProductFactory? instance;

        public static IProductFactory DefaultInstance
        {
            get
            {
                if (instance is not null)
                {
                    return instance;
                }

                try
                {
                    DefaultInstanceLock.Wait();

                    return instance ?? (instance = new ProductFactory());
                }
                finally
                {
                    DefaultInstanceLock.Release();
                }
            }
        }
        public ISldProduct CreateSldProduct()
            => new UnifiedLuminaireDataTools.Impl.Sld.SldProduct();

        public IUldProduct CreateUldProduct()
            => new UnifiedLuminaireDataTools.Impl.UldProduct();

        /// <summary>
        /// The new data item is bound to the product passed in, and each call creates a separate
        /// item.
        /// </summary>
        public IUldDataItem CreateDataItem(IUldProduct product)
            => new UnifiedLuminaireDataTools.Impl.DataItem.UldDataItem(product);

        /// <summary>
        /// The implementation constructor takes the emergency flag first and the data item second,
        /// the reverse of this method's parameters.
        /// </summary>
        public IUldLightEmittingObject CreateLightEmittingObject(
            IUldDataItem dataItem,
            bool isEmergency)
            => new UnifiedLuminaireDataTools.Impl.LightEmittingObj.UldLightEmittingObject(isEmergency, dataItem);

        public IUldPhotometricObject CreatePhotometricObject()
            => new UnifiedLuminaireDataTools.Impl.Photometry.UldPhotometricObject();

        /// <summary>
        /// A throwaway SldProduct is built on each call only to run its readability check, and
        /// nothing is kept.
        /// </summary>
        public bool IsSldReadable(string @file)
            => new UnifiedLuminaireDataTools.Impl.Sld.SldProduct().IsFileReadable(@file);

        public bool IsSldReadable(byte[] data)
            => new UnifiedLuminaireDataTools.Impl.Sld.SldProduct().IsFileReadable(data);

        /// <summary>
        /// Works like the SLD checks, with a fresh UldProduct on each call.
        /// </summary>
        public bool IsUldReadable(string @file)
            => new UnifiedLuminaireDataTools.Impl.UldProduct().IsFileReadable(@file);

        public bool IsUldReadable(byte[] data)
            => new UnifiedLuminaireDataTools.Impl.UldProduct().IsFileReadable(data);
    }
}
