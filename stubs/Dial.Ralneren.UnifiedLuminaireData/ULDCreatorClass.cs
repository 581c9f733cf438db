// Stand-in for the design program's luminaire-data COM library (Dial.Ralneren.LuminaireDataTools):
// the creator, which reads a product from bytes, sends it to the design program's project and
// saves it as a file. Reading, sending and the save check are done by this program's 003
// (UldCreator: validation of the manufacturer, then 007's ULD message; ProductValidator).
using System;
using System.IO;
using Dial.Ralneren.LuminaireDataTools.Interfaces;
using Dial.Ralneren.UnifiedLuminaireData;
using LuminaireDataTools.Abstracts;
using LuminaireDataTools.Impl;
using UnifiedLuminaireDataTools.Abstract;

namespace Dial.Ralneren.LuminaireDataTools
{
    public interface ULDCreator
    {
        IProductDisp6 Product { get; set; }
        object CreateFromSafearray(object data);
        void SendToProject();
        void SaveULD(string fileName);
    }

    public class ULDCreatorClass : ULDCreator, IDisposable
    {
        private readonly IUldCreator _creator = new UldCreator();
        private readonly IProductValidator _validator = new ProductValidator();

        public IProductDisp6 Product { get; set; }

        /// <summary>
        /// Reads a ULD, or a photometry file, into a new product, which becomes <see cref="Product"/>.
        /// </summary>
        public object CreateFromSafearray(object data)
        {
            if (!(_creator.CreateFromSafeArray((byte[])data) is IUldProduct product))
                throw new ArgumentException("The data is neither luminaire data (ULD) nor a photometry file.", nameof(data));

            Product = new ProductClass(product);
            return Product;
        }

        /// <summary>
        /// A product that was not sent (refused, no design program running, not delivered) fails
        /// with the dispatch status.
        /// </summary>
        public void SendToProject()
        {
            DispatchStatus status = _creator.SendToProject((Product as ProductClass)?.Synchronized());
            if (status != DispatchStatus.Sent)
                throw new InvalidOperationException("The luminaire data was not sent to the project: " + status + ".");
        }

        /// <summary>
        /// A product that may not be saved as a file (003's save check) writes nothing and fails as
        /// one that was not sent.
        /// </summary>
        public void SaveULD(string fileName)
        {
            if (!_validator.IsProductValidToSaveFile((Product as ProductClass)?.Synchronized()))
                throw new InvalidOperationException("The luminaire data was not saved to the file: " + DispatchStatus.InvalidProduct + ".");
            File.WriteAllBytes(fileName, (byte[])Product.SaveSafeArray());
        }

        public void Dispose()
        {
            _creator.Dispose();
            _validator.Dispose();
        }
    }
}
