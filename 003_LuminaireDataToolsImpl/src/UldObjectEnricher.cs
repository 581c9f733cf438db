using System.Linq;
using System.Threading;
using Dial.PhotometrySuite.Core.Public;
using LuminaireDataTools.Abstracts;
using LuminaireDataTools.Impl.Extensions;
using UnifiedLuminaireDataTools.Abstract;
using UnifiedLuminaireDataTools.Abstract.DataItem;
using UnifiedLuminaireDataTools.Abstract.LampData;
using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;
using UnifiedLuminaireDataTools.Abstract.Photometry;
using UnifiedLuminaireDataTools.Impl.LightEmittingObj;

namespace LuminaireDataTools.Impl;

/// <summary>
/// Fills ULD objects from photometry data: the reverse of the <see cref="Exporter"/>'s mapping.
/// Sizes in the photometry are in mm, in the ULD in m.
/// </summary>
public sealed class UldObjectEnricher : IUldObjectEnricher
  {
    private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
    private static IUldObjectEnricher? _instance;
    private readonly IProductFactory _productFactory;

    public static IUldObjectEnricher DefaultInstance
    {
      get
      {
        if (_instance is not null) return _instance;

        try
        {
          DefaultInstanceLock.Wait();
          return _instance ??= new UldObjectEnricher(PhotometrySuiteFactory.DefaultInstance);
        }
        finally
        {
          DefaultInstanceLock.Release();
        }
      }
    }

    /// <summary>
    /// The photometry data comes parsed by the factory's parser; only new ULD objects are
    /// created here, through the product factory.
    /// </summary>
    public UldObjectEnricher(IPhotometrySuiteFactory photometrySuiteFactory) => _productFactory = ProductFactory.DefaultInstance;

    public void Enrich(IUldProduct product, IPhotometryData photometryData, FileType fileType)
    {
      product.Manufacturer = photometryData.ChangeModel.Manufacturer;
    }

    public void Enrich(IUldDataItem dataItem, IPhotometryData photometryData)
    {
      var model = photometryData.ChangeModel;
      dataItem.Shape = model.Geometry == LdtGeometry.CylindricalSymCAxis ? Shape3dCodes.Circular : Shape3dCodes.Rectangular;
      dataItem.Texts.Add(new UldDataItemText { Name = model.ProductName, ArticleNo = model.ProductNumber });
      // As the exporter writes them back: the length is the data item's Y, the width its X; a round
      // one is as wide as its diameter, the length.
      dataItem.Size.Y = model.Length / 1000;
      dataItem.Size.X = (dataItem.Shape == Shape3dCodes.Circular ? model.Length : model.Width) / 1000;
      dataItem.Size.Z = model.Height / 1000;
    }

    /// <summary>
    /// Within a product the object's LEO is filled from the same data. Alone, a LEO it already
    /// belongs to takes over whether the photometry is absolute.
    /// </summary>
    public void Enrich(IUldPhotometricObject photometricObject, IPhotometryData photometryData, bool withinProduct)
    {
      var model = photometryData.ChangeModel;
      var distribution = photometryData.ChangeLightDistribution;
      photometricObject.Manufacturer = model.Manufacturer;
      photometricObject.MeasureProtocol = model.Metadata.ReportNumber;
      photometricObject.Url = model.Metadata.Filename;
      photometricObject.DirectRatios = model.DirectRatios;
      photometricObject.CorrectionFactor = distribution.ConversionFactor;
      photometricObject.MeasureTilt = model.Metadata.Tilt;
      photometricObject.Symmetry = distribution.Symmetry.ToUld();
      // All C-planes of the full circle, the intensities (cd/klm) plane after plane.
      photometricObject.CAngles = distribution.CAngles.ToArray();
      photometricObject.GAngles = distribution.GAngles.ToArray();
      photometricObject.IntensityValues = distribution.Intensities.SelectMany(plane => plane).ToArray();

      if (!withinProduct && photometricObject.UldLightEmittingObject != null)
        photometricObject.UldLightEmittingObject.IsAbsolutePhotometry = photometryData.IsAbsolutePhotometry;
    }

    /// <summary>
    /// Within a product the caller links the photometric object. Alone, the LEO's photometric
    /// object (a new one when it has none) is filled from the same data.
    /// </summary>
    public void Enrich(IUldLightEmittingObject leo, IPhotometryData photometryData, bool withinProduct)
    {
      var model = photometryData.ChangeModel;
      var photometryLeo = model.Leos[0];
      leo.Name = model.ProductName;
      // A luminous area of width 0 is a circle (shape 2) of the length as diameter, else a rectangle (1).
      leo.Shape2D = photometryLeo.Width == 0 ? 2 : 1;
      leo.Size.X = photometryLeo.Length / 1000;
      leo.Size.Y = (leo.Shape2D == 2 ? photometryLeo.Length : photometryLeo.Width) / 1000;
      leo.HeightC0 = photometryLeo.HeightC0 / 1000;
      leo.HeightC90 = photometryLeo.HeightC90 / 1000;
      leo.HeightC180 = photometryLeo.HeightC180 / 1000;
      leo.HeightC270 = photometryLeo.HeightC270 / 1000;
      leo.IsAbsolutePhotometry = photometryData.IsAbsolutePhotometry;
      leo.LampDatas.Clear();
      foreach (var equipment in model.Equipments)
        leo.LampDatas.Add(CreateLampData(equipment));

      if (withinProduct) return;
      var photometricObject = leo.PhotometricObject ?? _productFactory.CreatePhotometricObject();
      Enrich(photometricObject, photometryData, true);
      leo.PhotometricObject = photometricObject;
    }

    /// <summary>
    /// The reverse of <see cref="PhotometrySuiteFactory.CreateEquipment"/>: the lamp type and colour
    /// become the lamp data's one text.
    /// </summary>
    private static IUldLampData CreateLampData(IEquipmentMutable equipment)
    {
      var lampData = new UldLampData
      {
        NoLamps = equipment.NumberOfLamps,
        TotalFlux = equipment.TotalFlux,
        ColorIndex = equipment.ColorIndex,
        TotalLoad = equipment.Wattage,
      };
      lampData.Texts.Add(new UldLampText { Name = equipment.LampType, Color = equipment.Color });
      return lampData;
    }
  }
