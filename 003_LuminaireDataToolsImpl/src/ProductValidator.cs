/*
 * Decides whether a ULD product may be offered or saved by sending requests about its manufacturer
 * through an IDcfFramework. Products whose creator flag marks an SLD or ZD source pass at once.
 * For other products, the manufacturer name is first normalized by the plugin helper. One request
 * then checks that the manufacturer is valid, and a second checks for a feature flag. For saving,
 * the Ralneren profile can also grant permission. Disposal releases the framework only when this
 * validator created it.
 */
namespace LuminaireDataTools.Impl
{
    using System;
    using System.Linq;
    using System.Threading;
    using Abstracts;
    using DcfCommunication;
    using DcfCommunication.Abstracts;
    using Dial.Communication.Net.FlagTypes;
    using UnifiedLuminaireDataTools.Abstract;

    public sealed class ProductValidator : IProductValidator, IDisposable
    {
        private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
        /// <summary>
        /// Builds and sends the manufacturer requests whose replies the callbacks below inspect.
        /// </summary>
        private readonly IDcfFramework _framework;
        private readonly IPluginHelper _pluginHelper;
        private readonly IRalnerenProfile _ralnerenProfile;

        private readonly bool _shouldDispose;
        private bool _disposed;
        private static IProductValidator? instance;

        public static IProductValidator DefaultInstance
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

                    // Uses the shared framework, helper and profile, so _shouldDispose stays false
                    // and disposing this validator leaves them alone.
                    return instance ?? (instance = new ProductValidator(DcfFramework.DefaultInstance, PluginHelper.DefaultInstance, RalnerenProfile.DefaultInstance));
                }
                finally
                {
                    DefaultInstanceLock.Release();
                }
            }
        }

        public ProductValidator()
            : this(new DcfFramework(), new PluginHelper(), new RalnerenProfile())
        {
            // Marks the framework built by the chained constructor call as owned, overriding the
            // false that constructor set.
            this._shouldDispose = true;
        }

        public ProductValidator(IDcfFramework framework, IPluginHelper pluginHelper, IRalnerenProfile ralnerenProfile)
        {
            this._framework = framework;
            this._pluginHelper = pluginHelper;
            this._ralnerenProfile = ralnerenProfile;
            this._shouldDispose = false;
        }

        /// <summary>
        /// Checks whether a ULD data item can be written.
        /// </summary>
        /// <param name="uldProduct">The product to check.</param>
        /// <returns>Returns if writing a ULD file is possible.</returns>
        public bool IsProductValidToSaveFile(IUldProduct uldProduct)
        {
            // These four creator flags skip every manufacturer query and return true.
            if (uldProduct.CreatorFlag is UldCreatorFlag.Sld or UldCreatorFlag.SldDevice or UldCreatorFlag.Zd ||
                uldProduct.CreatorFlag is UldCreatorFlag.ZdDevice)
            {
                return true;
            }

            string manufacturer = this._pluginHelper.GetCorrectManufacturerName(uldProduct.Manufacturer);

            // && binds tighter than ||, so the result is (manufacturer valid and has
            // SaveLuminaire) or ULD export enabled in the profile. The manufacturer queries run
            // first, and an invalid manufacturer skips the flag query. Example: a valid
            // manufacturer without the flag, with export enabled, gives true.
            return IsManufacturerValid(manufacturer) &&
                   DoesManufactureHaveFlag(manufacturer, FlagTypes.SaveLuminaire) ||
                         this._ralnerenProfile.IsUldExportEnabled();
        }

        /// <summary>
        /// Checks if a ULD data item can be written.
        /// </summary>
        /// <param name="uldProduct">The product to check.</param>
        /// <returns>Returns if writing this ULD file is fine.</returns>
        public bool IsProductValid(IUldProduct uldProduct)
        {
            if (uldProduct.CreatorFlag is UldCreatorFlag.Sld or UldCreatorFlag.SldDevice or UldCreatorFlag.Zd ||
                uldProduct.CreatorFlag is UldCreatorFlag.ZdDevice)
            {
                return true;
            }

            string manufacturer = this._pluginHelper.GetCorrectManufacturerName(uldProduct.Manufacturer);

            // Unlike the save check, no profile setting can override this result. Both the
            // validity reply and the OfferULD flag are required.
            return IsManufacturerValid(manufacturer) &&
                         DoesManufactureHaveFlag(manufacturer, FlagTypes.OfferULD);
        }

        private bool IsManufacturerValid(string manufacturer)
        {
            IWrappedMessage messageForManufValidRequest = this._framework.CreateMessageForManufValidRequest(manufacturer);

            return this._framework.SendMessageWithReply(messageForManufValidRequest, (IWrappedMessage reply) =>
            {
                // True only when a reply arrived, its ManufName part names exactly this
                // manufacturer, and that part carries a Valid bool set to true. A missing part or
                // missing bool yields false.
                return (reply != null) && reply.TryGetPart("ManufName", out var messagePart) && (messagePart != null) &&
                       IsMessagePartForManufacturer(manufacturer, messagePart) &&
                            messagePart.TryGetBoolPart("Valid", out var _Valid) && _Valid;
            });
        }

        private bool DoesManufactureHaveFlag(string manufacturer, string requiredFlag)
        {
            IWrappedMessage messageForManufacturerFeatureReq =
                    this._framework.CreateMessageForManufFeatureRequest(manufacturer);

            return this._framework.SendMessageWithReply(messageForManufacturerFeatureReq, (IWrappedMessage reply) =>
            {
                if (reply == null)
                {
                    return false;
                }

                // A reply may hold several ManufName parts, and only those naming this
                // manufacturer are searched. One exact ordinal Flag match is enough, so flags
                // OfferULD and SaveLuminaire together satisfy either request.
                return reply.GetParts("ManufName")
                            .Where(p => IsMessagePartForManufacturer(manufacturer, p))
                            .Any(
                                manufPart => manufPart.GetStrings("Flag")
                                                          .Exists(flag => string.Equals(flag, requiredFlag, StringComparison.Ordinal)));
            });
        }

        private bool IsMessagePartForManufacturer(string manufacturer, IWrappedMessagePart messagePart)
        {
            // The comparison is ordinal and case-sensitive, so the reply must echo the name
            // exactly as normalized, in uppercase. A part without a string value never matches.
            return messagePart.TryGetString(out var text) && string.Equals(text, manufacturer, StringComparison.Ordinal);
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

            // Set first, so later calls from Dispose or the finalizer do nothing.
            _disposed = true;

            if (this._shouldDispose)
            {
                this._framework.Dispose();
            }
        }

        /// <summary>
        /// Disposes the <see cref="ProductValidator"/>.
        /// </summary>
        public void Dispose()
        {
            DisposeFramework();
            GC.SuppressFinalize(this);
        }

#pragma warning disable CA1063 // The Dispose pattern isn't needed as there are no unmanaged resources.
        ~ProductValidator()
        {
            DisposeFramework();
        }
#pragma warning restore CA1063
    }
}
