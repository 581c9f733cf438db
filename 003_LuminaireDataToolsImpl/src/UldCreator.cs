using System;
using System.IO;
using System.Threading;
using Dial.PhotometrySuite.Core.Public;
using LuminaireDataTools.Abstracts;
using LuminaireDataTools.Abstracts.Exceptions;
using UnifiedLuminaireDataTools.Abstract;
using UnifiedLuminaireDataTools.Abstract.DataItem;
using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;
using UnifiedLuminaireDataTools.Abstract.Photometry;
using UnifiedLuminaireDataTools.Abstract.Sld;

namespace LuminaireDataTools.Impl
{
    /// <inheritdoc />
    /// <summary>
    /// <see cref="IUldCreator" /> default implementation which holds all necessary data for creating and interacting with RalneRen
    /// </summary>
    public sealed class UldCreator : IUldCreator
    {
        /// <summary>
        /// Do not use that instance therefore this is private
        /// </summary>
        private static IUldCreator _defaultInstance;

        /// <summary>
        /// Lock object to create <see cref="DefaultInstance"/>.
        /// </summary>
        private static readonly SemaphoreSlim DefaultInstanceLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Instance hold by <see cref="UldCreator"/>
        /// Can be used as all dependencies are singletons
        /// </summary>
        public static IUldCreator DefaultInstance
        {
            get
            {
                // Fast path without the lock once the instance exists; the field is only assigned
                // while the lock is held.
                if (_defaultInstance != null) return _defaultInstance;
                try
                {
                    DefaultInstanceLock.Wait();
                    // Checked again under the lock because another thread may have created the
                    // instance while this one waited.
                    if (_defaultInstance != null) return _defaultInstance;

                    return _defaultInstance ?? (_defaultInstance = new UldCreator(
                        PhotometryLoader.DefaultInstance, 
                        UldDispatcher.DefaultInstance, 
                        FileHelper.DefaultInstance, 
                        ProductFactory.DefaultInstance,
                        UldObjectEnricher.DefaultInstance, 
                        Downloader.DefaultInstance));
                }
                finally
                {
                    // Released on every exit, including the early return above, so later callers
                    // never block.
                    DefaultInstanceLock.Release();
                }
            }
        }

        private readonly IPhotometryLoader _photometryLoader;
        private readonly IUldDispatcher _uldDispatcher;
        private readonly IFileHelper _fileHelper;
        private readonly IProductFactory _productFactory;
        private readonly IUldObjectEnricher _uldObjectEnricher;
        private readonly IDownloader _downloader;
        /// <summary>
        /// True only when this instance built its own dependencies; then Dispose and the finalizer
        /// also dispose the dispatcher.
        /// </summary>
        private readonly bool _shouldDispose;

        /// <summary>
        /// Public Constructor for the Creator class. Initializes all dependencies.
        /// MUST use this Constructor when no dependency be injected into the Creator instance.
        /// </summary>
        public UldCreator()
        {
            // One factory is shared by the loader, file helper and enricher.
            PhotometrySuiteFactory factory = new PhotometrySuiteFactory();
            _photometryLoader = new PhotometryLoader(factory);
            _uldDispatcher = new UldDispatcher();
            _productFactory = new ProductFactory();
            // The file helper takes the product factory, so that factory has to be created first.
            _fileHelper = new FileHelper(factory, _productFactory);
            _uldObjectEnricher = new UldObjectEnricher(factory);
            _downloader = new Downloader();
            _shouldDispose = true;
        }

        /// <summary>
        /// Creates a new UldCreator instance with all dependencies for full functionality.
        /// </summary>
        /// <param name="photometryLoader">The photometry loader instance.</param>
        /// <param name="uldDispatcher">The uld dispatcher instance.</param>
        /// <param name="fileHelper">FileHelper instance</param>
        /// <param name="productFactory">ProductFactory instance</param>
        /// <param name="uldObjectEnricher">UldObjectEnricher instance</param>
        /// <param name="downloader">Httpclient wrapper instance</param>
        public UldCreator(IPhotometryLoader photometryLoader, IUldDispatcher uldDispatcher, IFileHelper fileHelper, IProductFactory productFactory, IUldObjectEnricher uldObjectEnricher, IDownloader downloader)
        {
            _photometryLoader = photometryLoader;
            _uldDispatcher = uldDispatcher;
            _fileHelper = fileHelper;
            _productFactory = productFactory;
            _uldObjectEnricher = uldObjectEnricher;
            _downloader = downloader;
            // Injected dependencies belong to the caller and are never disposed here.
            _shouldDispose = false;
        }

        /// <summary>
        /// Sends an given <see cref="IUldProduct"/> to RalneRen Project.
        /// </summary>
        /// <param name="product">The <see cref="IUldProduct"/> which should be send to RalneRen</param>
        /// <returns>The <see cref="DispatchStatus"/></returns>
        public DispatchStatus SendToProject(IUldProduct product)
        {
            return _uldDispatcher.SendToProject(product);
        }

        /// <summary>
        /// Sends an given <see cref="IUldProduct"/> to RalneRen UserDatabase.
        /// </summary>
        /// <param name="product">The <see cref="IUldProduct"/> which should be send to RalneRen</param>
        /// <returns>The <see cref="DispatchStatus"/></returns>
        public DispatchStatus SendToDatabase(IUldProduct product)
        {
            return _uldDispatcher.SendToDatabase(product);
        }

        /// <inheritdoc />
        /// <summary>
        /// Creates a <see cref="IUldProduct" /> without any data.
        /// Also this product is flagged to be ignored when an IUldObjUld is created and dispatch in case when
        /// enrichment is called first and than creation process is completed.
        /// </summary>
        /// <returns>
        /// Returns an empty <see cref="IUldProduct" />
        /// </returns>
        public IUldProduct CreateEmptyUld()
        {
            IUldProduct product = _productFactory.CreateUldProduct();
            // This flag marks the product so the creation process can tell it apart from products
            // filled from a file.
            product.CreatorFlag = UldCreatorFlag.CreatedEmpty;
            return product;
        }

        /// <summary>
        /// Returns false with a null product when the data is unreadable or loading throws;
        /// exceptions never leave this method.
        /// </summary>
        public bool TryCreateUldFromBinary(byte[] data, out IUldProduct product)
        {
            // Checked before a product is created, so unreadable data allocates nothing.
            if (!_productFactory.IsUldReadable(data))
            {
                product = null;
                return false;
            }

            try
            {
                product = _productFactory.CreateUldProduct();
                product.LoadFile(data);
                return true;
            }
            catch
            {
                // Any exception from loading is swallowed, and the partly loaded product is
                // dropped.
                product = null;
                return false;
            }
        }

        /// <summary>
        /// Create an <see cref="IProduct" /> by a given filepath.
        /// Filepath also be an valid URL to a file online.
        /// For that needed filename will be extracted form URL.
        ///
        /// Returned object does not have to be an <see cref="IUldObjUld" />
        /// </summary>
        /// <param name="file">may be a valid local file or a valid URL</param>
        /// <returns>Return a created <see cref="IUldProduct" /> or <see cref="ISldProduct" />, or <see langword="null"/> when format not expected</returns>
        public IProduct CreateFromFile(string file)
        {
            if (string.IsNullOrWhiteSpace(file)) throw new ArgumentException(nameof(file) + " must not be null, empty or whitespace", nameof(file));

            // Local paths win over URLs; the original string is passed on and stored as the Url of
            // the photometric object.
            if (_fileHelper.TryGetLocalPath(file, out var localPath)) return CreateFromFileInternal(localPath, file);

            // Throws potentially an UriFormatException. That is meant to happen!
            if (!_fileHelper.TryGetUrl(file, out _)) return null;
            // This call does not come back here for a URL, because CreateFromUrl only falls back
            // when TryGetUrl fails.
            return CreateFromUrl(file);
        }

        /// <summary>
        /// Downloads the file to a temporary file, builds the product from it and then deletes the
        /// temporary file.
        /// </summary>
        public IProduct CreateFromUrl(string file)
        {
            if (string.IsNullOrWhiteSpace(file)) throw new ArgumentException(nameof(file) + " must not be null, empty or whitespace", nameof(file));

            if (!_fileHelper.TryGetUrl(file, out var url)) {
                // CreateFromFile goes straight to the local branch, as long as TryGetLocalPath
                // gives the same answer for the same string on both calls; otherwise these two
                // methods would call each other without end.
                if (_fileHelper.TryGetLocalPath(file, out _)) return CreateFromFile(file);
                throw new ArgumentException(nameof(file) + " must be a valid URL", nameof(file));
            }

            var data = _downloader.Download(url);

            // The exception message includes whatever path the helper returned, even when saving
            // failed.
            if (!_fileHelper.TryToSaveTemporary(data, out var temporaryFilePath)) {
                throw new UnableToCreateTempFileException("Unable to create temporaryfile at " + temporaryFilePath);
            }

            try {
                // The original URL, not the temporary path, is passed as the url, so the product
                // records where the data came from.
                return CreateFromFileInternal(temporaryFilePath, file);
            } finally {
                // Runs whether creation succeeds or throws, so the temporary file never outlives
                // this call; the product has to be fully loaded before it returns.
                _fileHelper.TryDelete(temporaryFilePath);
            }
        }

        public IProduct CreateFromSafeArray(byte[] bytes)
        {
            // Unlike the Try methods, empty input throws here instead of returning false or null.
            if (bytes == null || bytes.Length == 0)
                throw new ArgumentException(nameof(bytes) + " must not be null or empty", nameof(bytes));

            return CreateFromFileInternal(bytes);
        }

        public bool TryEnrichProduct(IUldProduct product, string file)
        {
            // Returns false without downloading when the string is not a local path; the string
            // itself is kept as the Url.
            return _fileHelper.TryGetLocalPath(file, out var localPath) && TryEnrichProductInternal(product, localPath, file);
        }

        public bool TryEnrichProduct(IUldProduct product, byte[] data)
        {
            // Formats it cannot take return false; a ULD replaces the product contents; every
            // other type falls through to photometric enrichment.
            FileType fileType = _fileHelper.GetFileType(data);
            switch (fileType)
            {
                case FileType.Unknown:
                case FileType.SLD:
                    return false;
                case FileType.ULD:
                    product.LoadFile(data);
                    return true;
            }

            // Loader exceptions are not caught here, so "Try" covers only the format check. No Url
            // is set on this byte path.
            IPhotometryData photometryData = _photometryLoader.CreatePhotometryData(data);
            // Each call adds a new data item, so enriching the same product twice leaves two
            // items.
            EnrichUldProductFromPhotometricFile(product, photometryData, fileType);
            return true;
        }

        /// <summary>
        /// Fills a <see cref="IProduct"/> with the content of a valid file.
        /// Valid filetypes are supported by <see cref="IFileHelper.GetFileType(string)"/> which is .sld, .ldt, .ies or .xml
        /// </summary>
        /// <remarks>Should only be called with a local file. If you want to download a file use <see cref="CreateFromUrl"/>.</remarks>
        /// <param name="file">Valid local file accessable with local name. No URL or UNC allowed</param>
        /// <param name="url">URL to the file, it comes from</param>
        /// <returns>New Instance of <see cref="IUldProduct"/> or <see cref="ISldProduct"/>, or <see langword="null"/> when format not expected</returns>
        IProduct CreateFromFileInternal(string file, string url) {
            // Throws for a missing file, where the Try methods return false.
            if (!_fileHelper.Exists(file))
                throw new FileNotFoundException("File " + file + " not exists", file);

            FileType fileType = _fileHelper.GetFileType(file);
            switch (fileType) {
                // Unrecognised formats give null, not an exception.
                case FileType.Unknown: return null;
                case FileType.SLD: return CreateSld(file);
                case FileType.ULD: return CreateUld(file);
                // Every recognised type other than SLD and ULD is treated as photometric.
                default: return CreateUldFromPhotometricFile(file, url, fileType);
            }
        }

        IProduct CreateFromFileInternal(byte[] data)
        {
            FileType fileType = _fileHelper.GetFileType(data);
            switch (fileType)
            {
                case FileType.Unknown: return null;
                case FileType.SLD: return CreateSld(data);
                case FileType.ULD: return CreateUld(data);
                default: return CreateUldFromPhotometricFile(data, fileType);
            }
        }

        /// <summary>
        /// Creates a <see cref="IUldProduct"/> filled with loaded data from file.
        /// </summary>
        /// <remarks>Should only be called with a local file. If you want to download a file use <see cref="CreateFromUrl"/>.</remarks> 
        /// <param name="file">Valid local related file</param>
        /// <param name="url">URL to the file, it comes from</param>
        /// <param name="fileType">Type of the file based on <see cref="IFileHelper.GetFileType(string)"/></param>
        /// <returns>New Instance of <see cref="IUldProduct"/></returns>
        IProduct CreateUldFromPhotometricFile(string file, string url, FileType fileType) {
            IUldProduct product = _productFactory.CreateUldProduct();
            EnrichUldProductFromPhotometricFile(product, file, url, fileType);
            return product;
        }

        IProduct CreateUldFromPhotometricFile(byte[] data, FileType fileType)
        {
            IUldProduct product = _productFactory.CreateUldProduct();
            EnrichUldProductFromPhotometricFile(product, data, fileType);
            return product;
        }

        /// <inheritdoc cref="TryEnrichProduct(IUldProduct,string)"/>
        /// <param name="file">Valid local file</param>
        /// <param name="url">URL to the file, it comes from</param>
        bool TryEnrichProductInternal(IUldProduct product, string file, string url)
        {
            if (!_fileHelper.Exists(file))
            {
                return false;
            }

            FileType fileType = _fileHelper.GetFileType(file);
            switch (fileType)
            {
                case FileType.Unknown:
                case FileType.SLD:
                    return false;
                case FileType.ULD:
                    product.LoadFile(file);
                    return true;
            }

            EnrichUldProductFromPhotometricFile(product, file, url, fileType);
            return true;
        }

        /// <summary>
        /// Fills a <see cref="IUldProduct"/> with loaded data from photometric file.
        /// </summary>
        /// <param name="product">ULD Product to enrich</param>
        /// <param name="file">Valid local file</param>
        /// <param name="url">URL to the file, it comes from</param>
        /// <param name="fileType">Type of the file based on <see cref="IFileHelper.GetFileType(string)"/></param>
        void EnrichUldProductFromPhotometricFile(IUldProduct product, string file, string url, FileType fileType)
        {
            var photometryData = _photometryLoader.CreatePhotometryData(file);
            var photometricObject = EnrichUldProductFromPhotometricFile(product, photometryData, fileType);
            // Set after enrichment so the enricher cannot overwrite it.
            photometricObject.Url = url;
        }

        void EnrichUldProductFromPhotometricFile(IUldProduct product, byte[] data, FileType fileType)
        {
            IPhotometryData photometryData = _photometryLoader.CreatePhotometryData(data);
            EnrichUldProductFromPhotometricFile(product, photometryData, fileType);
        }

        IUldPhotometricObject EnrichUldProductFromPhotometricFile(IUldProduct product, IPhotometryData photometryData, FileType fileType)
        {
            // All three objects are created first and filled from the same photometry data.
            IUldDataItem dataItem = _productFactory.CreateDataItem(product);
            IUldLightEmittingObject lightEmittingObject = _productFactory.CreateLightEmittingObject(dataItem, false);
            IUldPhotometricObject photometricObject = _productFactory.CreatePhotometricObject();

            // The product is enriched before the new data item is attached. If a later Enrich call
            // throws, the product may already be changed while the item is not added below.
            _uldObjectEnricher.Enrich(product, photometryData, fileType);
            _uldObjectEnricher.Enrich(dataItem, photometryData);
            // The full build passes true here, while the standalone Try methods for a single part
            // pass false.
            _uldObjectEnricher.Enrich(photometricObject, photometryData, true);
            _uldObjectEnricher.Enrich(lightEmittingObject, photometryData, true);

            // Linked only after enrichment, and the data item is added to the product last.
            lightEmittingObject.PhotometricObject = photometricObject;
            dataItem.LightEmittingObjs.Add(lightEmittingObject);
            product.DataItems.Add(dataItem);
            return photometricObject;
        }

        public bool TryEnrichPhotometricObj(IUldPhotometricObject photometricObject, string file)
        {
            return _fileHelper.TryGetLocalPath(file, out var localPath) && TryEnrichPhotometricObjInternal(photometricObject, localPath, file);
        }

        public bool TryEnrichPhotometricObj(IUldPhotometricObject photometricObject, byte[] data)
        {
            FileType fileType = _fileHelper.GetFileType(data);
            // Only photometric formats can fill a single photometric object.
            if (fileType == FileType.Unknown || fileType == FileType.SLD || fileType == FileType.ULD)
                return false;

            IPhotometryData photometryData = _photometryLoader.CreatePhotometryData(data);
            _uldObjectEnricher.Enrich(photometricObject, photometryData, false);

            return true;
        }

        /// <inheritdoc cref="TryEnrichPhotometricObj(IUldPhotometricObject, string)" />
        /// <param name="file">Valid local file</param>
        /// <param name="url">URL to the file, it comes from</param>
        bool TryEnrichPhotometricObjInternal(IUldPhotometricObject photometricObject, string file, string url)
        {
            if (!_fileHelper.Exists(file))
            {
                return false;
            }

            FileType fileType = _fileHelper.GetFileType(file);
            if (fileType == FileType.Unknown || fileType == FileType.SLD || fileType == FileType.ULD)
                return false;

            var photometryData = _photometryLoader.CreatePhotometryData(file);
            _uldObjectEnricher.Enrich(photometricObject, photometryData, false);
            photometricObject.Url = url;

            return true;
        }

        public bool TryEnrichDataItem(IUldDataItem dataItem, string file)
        {
            // The data item path takes no url, so no source is recorded.
            return _fileHelper.TryGetLocalPath(file, out var localPath) && TryEnrichDataItemInternal(dataItem, localPath);
        }

        /// <inheritdoc cref="TryEnrichDataItem(IUldDataItem, string)" />
        /// <param name="file">Valid local file</param>
        bool TryEnrichDataItemInternal(IUldDataItem dataItem, string file)
        {
            if (!_fileHelper.Exists(file))
            {
                return false;
            }

            FileType fileType = _fileHelper.GetFileType(file);
            if (fileType == FileType.Unknown || fileType == FileType.SLD || fileType == FileType.ULD)
                return false;

            var photometryData = _photometryLoader.CreatePhotometryData(file);
            _uldObjectEnricher.Enrich(dataItem, photometryData);

            return true;
        }

        public bool TryEnrichLightEmittingObj(IUldLightEmittingObject leo, string file)
        {
            return _fileHelper.TryGetLocalPath(file, out var localPath) && TryEnrichLightEmittingObjInternal(leo, localPath, file);
        }

        public bool TryEnrichLightEmittingObj(IUldLightEmittingObject leo, byte[] data)
        {
            FileType fileType = _fileHelper.GetFileType(data);
            if (fileType == FileType.Unknown || fileType == FileType.SLD || fileType == FileType.ULD)
                return false;

            IPhotometryData photometryData = _photometryLoader.CreatePhotometryData(data);
            _uldObjectEnricher.Enrich(leo, photometryData, false);
            return true;
        }

        bool TryEnrichLightEmittingObjInternal(IUldLightEmittingObject leo, string file, string url)
        {
            if (!_fileHelper.Exists(file))
            {
                return false;
            }

            FileType fileType = _fileHelper.GetFileType(file);
            if (fileType == FileType.Unknown || fileType == FileType.SLD || fileType == FileType.ULD)
                return false;

            var photometryData = _photometryLoader.CreatePhotometryData(file);
            _uldObjectEnricher.Enrich(leo, photometryData, false);
            // The source is recorded only when the object has a photometric object after
            // enrichment.
            if (leo.PhotometricObject != null) leo.PhotometricObject.Url = url;
            return true;
        }

        IProduct CreateSld(string file)
        {
            ISldProduct product = _productFactory.CreateSldProduct();
            product.LoadFile(file);
            return product;
        }

        IProduct CreateSld(byte[] data)
        {
            ISldProduct product = _productFactory.CreateSldProduct();
            product.LoadFile(data);
            return product;
        }

        IProduct CreateUld(string file)
        {
            IUldProduct product = _productFactory.CreateUldProduct();
            product.LoadFile(file);
            return product;
        }

        IProduct CreateUld(byte[] data)
        {
            IUldProduct product = _productFactory.CreateUldProduct();
            product.LoadFile(data);
            return product;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            DisposeDispatcher();
            // Stops the finalizer from running DisposeDispatcher again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// C#-Destructor inherited from object to avoid implicit invocation of garbage collection methods by the runtime
        /// Wrap line with DisposeDispatcher();
        /// </summary>
        ~UldCreator()
        {
            // Reached only when Dispose was never called.
            DisposeDispatcher();
        }

        private void DisposeDispatcher()
        {
            // Injected dispatchers belong to the caller and are left alone.
            if (!_shouldDispose) return;
            _uldDispatcher.Dispose();
        }
    }
}
