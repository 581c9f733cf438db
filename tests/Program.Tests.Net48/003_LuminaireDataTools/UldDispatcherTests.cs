/*
 * Tests that the ULD dispatcher refuses a product the validator rejects without touching the
 * outbox folder. It also tests that a product flagged Sld is sent to the database target and
 * written to the outbox as a .uld file plus a .txt file naming the target. The constructor points
 * the DIAL_COMMUNICATION_OUTBOX environment variable at a fresh temp folder, and Dispose clears
 * the variable and deletes the folder. So the folder exists afterwards only if dispatch wrote
 * something. The "Outbox" collection keeps these classes from running at the same time, because
 * the variable is shared by the whole process.
 */
using System;
using System.IO;
using System.Linq;
using DcfCommunication;
using LuminaireDataTools.Abstracts;
using LuminaireDataTools.Impl;
using UnifiedLuminaireDataTools.Abstract;
using UnifiedLuminaireDataTools.Impl;
using UnifiedLuminaireDataTools.Impl.DataItem;
using Xunit;

namespace Program.Tests.Net48.LuminaireDataTools
{
    [Collection("Outbox")]
    public class UldDispatcherTests : IDisposable
    {
        /// <summary>
        /// A new folder name per test instance. It is not created here, so a later Directory.Exists
        /// check tells whether dispatch wrote anything.
        /// </summary>
        private readonly string _outbox = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public UldDispatcherTests()
        {
            Environment.SetEnvironmentVariable("DIAL_COMMUNICATION_OUTBOX", _outbox);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DIAL_COMMUNICATION_OUTBOX", null);
            if (Directory.Exists(_outbox)) Directory.Delete(_outbox, true);
        }

        /// <summary>
        /// Builds a product with one data item holding one text with article number A-1, so the
        /// round trip in the Sld test can check nested content as well as the manufacturer.
        /// </summary>
        private static UldProduct Product(string manufacturer, UldCreatorFlag flag)
        {
            var product = new UldProduct { Manufacturer = manufacturer, CreatorFlag = flag };
            var dataItem = new UldDataItem(product);
            dataItem.Texts.Add(new UnifiedLuminaireDataTools.Abstract.DataItem.UldDataItemText { ArticleNo = "A-1" });
            product.DataItems.Add(dataItem);
            return product;
        }

        [Fact]
        public void ManufacturerProductIsRefusedAsTheManufacturerIsNotValid()
        {
            using (var validator = new ProductValidator())
            using (var dispatcher = new UldDispatcher(new DcfFramework(), validator))
            {
                // The manufacturer name used here is one the validator refuses, so SendToProject
                // must stop at validation and report InvalidProduct.
                UldProduct product = Product("Zumtobel Staff", UldCreatorFlag.None);
                Assert.False(validator.IsProductValidToSaveFile(product));
                Assert.Equal(DispatchStatus.InvalidProduct, dispatcher.SendToProject(product));
            }

            // Checked after the using block has disposed both dispatcher and validator: a refused
            // product leaves no outbox folder behind.
            Assert.False(Directory.Exists(_outbox));
        }

        [Fact]
        public void SldProductIsSentWithoutAskingAndLandsInTheOutbox()
        {
            using (var dispatcher = new UldDispatcher(new DcfFramework(), new ProductValidator()))
            {
                // SendToDatabase returns Sent with no prompt to handle.
                Assert.Equal(DispatchStatus.Sent, dispatcher.SendToDatabase(Product("Acme", UldCreatorFlag.Sld)));
            }

            var delivered = new UldProduct();
            // Single() also asserts that exactly one .uld file was written, and LoadFile reads it
            // back so the checks cover what was actually serialized.
            delivered.LoadFile(Directory.GetFiles(_outbox, "*.uld").Single());
            Assert.Equal("Acme", delivered.Manufacturer);
            Assert.Equal("A-1", delivered.DataItems.Single().Texts.Single().ArticleNo);
            // The .txt file that travels with the .uld records the target, which shows up as
            // UserDatabase for the database target.
            Assert.Contains("Target: UserDatabase", File.ReadAllText(Directory.GetFiles(_outbox, "*.txt").Single()));
        }
    }
}
