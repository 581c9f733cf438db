/*
 * Turns unified photometric objects into PhotometrySuite data and exports that data as a polar
 * diagram image or an LDT file. Both export paths work the same way. They build a light
 * distribution from the object's angles, intensities and symmetry, then wrap it in a
 * light-emitting object and photometry data through the injected factory. Metadata, lamp equipment
 * and dimensions are then copied onto the data's change model. Polar diagrams are drawn with fixed
 * minimal settings and serialised according to the requested format. A single shared instance,
 * built on the default suite factory, is created lazily under a lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using LuminaireDataTools.Abstracts;
using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;
using UnifiedLuminaireDataTools.Abstract.Photometry;

namespace LuminaireDataTools.Impl;

public class Exporter : IExporter
  {
    private static readonly SemaphoreSlim DefaultInstanceLock = new(1, 1);
    private static IExporter? _instance;
    private readonly IPhotometrySuiteFactory _factory;

    public static IExporter DefaultInstance
    {
      get
      {
        // Fast path without the lock once the instance exists.
        if (_instance is not null) return _instance;

        try
        {
          DefaultInstanceLock.Wait();
          // Checks again inside the lock, so threads that queued behind the creating thread reuse
          // its instance.
          return _instance is not null
            ? _instance
            : _instance ??= new Exporter(PhotometrySuiteFactory.DefaultInstance);
        }
        finally
        {
          DefaultInstanceLock.Release();
        }
      }
    }

    public Exporter(IPhotometrySuiteFactory factory) => _factory = factory;

    public byte[] CreatePolarDiagram(IUldLightEmittingObject uldLightEmittingObj,
      int size,
      Dial.PhotometrySuite.Gfx.Factory.GfxFormat format)
    {
      // This overload requires the LEO to carry a photometric object; without one it throws
      // ArgumentException.
      if (uldLightEmittingObj.PhotometricObject is null) throw new ArgumentException("LEO must have a photometric object");

      return CreatePolarDiagram(uldLightEmittingObj.PhotometricObject, size, format);
    }

    public byte[] CreatePolarDiagram(UnifiedLuminaireDataTools.Abstract.Photometry.IUldPhotometricObject photometricObject, int size, Dial.PhotometrySuite.Gfx.Factory.GfxFormat format)
    {
      // Only the first lamp data's total flux is used. If the object has no LEO, or the LEO has no
      // lamp data, the flux is 0, and without a LEO the photometry is treated as relative (not
      // absolute).
      var _lightDist = _factory.CreateLightDistribution(
        photometricObject.CAngles,
        photometricObject.GAngles,
        photometricObject.IntensityValues,
        photometricObject.Symmetry,
        photometricObject.UldLightEmittingObject?.LampDatas.FirstOrDefault()?.TotalFlux ?? 0,
        photometricObject.UldLightEmittingObject?.IsAbsolutePhotometry ?? false);

      var _leo = _factory.CreateLightEmittingObject(_lightDist);
      var _photometryData = _factory.CreatePhotometryData(_leo);

      // Enrichment must come after CreatePhotometryData, because it writes into that data's change
      // model, including the first entry of its Leos list.
      EnrichPhotometryData(photometricObject, _photometryData);

      return CreatePolarDiagram(_photometryData, size, format);
    }

    public byte[] CreatePolarDiagram(Dial.PhotometrySuite.Core.Public.IPhotometryData photometryData, int size, Dial.PhotometrySuite.Gfx.Factory.GfxFormat format)
    {
      // A size of zero or less falls back to 100 inside CreateDefaultSettings.
      var settings = CreateDefaultSettings(size);

      var polarChart = _factory.CreatePolarChart(photometryData, settings);

      // Bitmap, Emf and Jpeg are saved from the created image object. Svg, Png and Tiff are saved
      // from the text of the wrapped bitmap. Any other value throws ArgumentOutOfRangeException.
      return format switch
      {
        Dial.PhotometrySuite.Gfx.Factory.GfxFormat.Bitmap => CreatePolarChartAsBitmap(polarChart, format),
        Dial.PhotometrySuite.Gfx.Factory.GfxFormat.Emf => CreatePolarChartAsBitmap(polarChart, format),
        Dial.PhotometrySuite.Gfx.Factory.GfxFormat.Jpeg => CreatePolarChartAsBitmap(polarChart, format),
        Dial.PhotometrySuite.Gfx.Factory.GfxFormat.Svg => CreatePolarChartAsString(polarChart, format),
        Dial.PhotometrySuite.Gfx.Factory.GfxFormat.Png => CreatePolarChartAsString(polarChart, format),
        Dial.PhotometrySuite.Gfx.Factory.GfxFormat.Tiff => CreatePolarChartAsString(polarChart, format),
        _ => throw new ArgumentOutOfRangeException(nameof(format), format, null),
      };
    }

    public byte[] CreateLdtFile(IUldPhotometricObject photometricObject)
    {
      // Builds the photometry data exactly as the polar diagram path does, so both exports carry
      // the same values; only the final step writes LDT bytes instead of drawing a chart.
      var _lightDist = _factory.CreateLightDistribution(
        photometricObject.CAngles,
        photometricObject.GAngles,
        photometricObject.IntensityValues,
        photometricObject.Symmetry,
        photometricObject.UldLightEmittingObject?.LampDatas.FirstOrDefault()?.TotalFlux ?? 0,
        photometricObject.UldLightEmittingObject?.IsAbsolutePhotometry ?? false);

      var _leo = _factory.CreateLightEmittingObject(_lightDist);
      var _photometryData = _factory.CreatePhotometryData(_leo);

      EnrichPhotometryData(photometricObject, _photometryData);

      return _factory.WritePhotometryDataToLdt(_photometryData);
    }

    /// <summary>
    /// The three steps run in this order. The photometric object always contributes. The LEO and
    /// its parent data item are skipped when null, and a null LEO also makes the parent null
    /// through the null-conditional access.
    /// </summary>
    private void EnrichPhotometryData(IUldPhotometricObject photometricObject, Dial.PhotometrySuite.Core.Public.IPhotometryData photometryData)
    {
      EnrichPhotometryDataFromPhotometricObject(photometryData, photometricObject);
      EnrichPhotometryDataFromLightEmittingObject(photometryData, photometricObject.UldLightEmittingObject);
      EnrichPhotometryDataFromDataItem(photometryData, photometricObject.UldLightEmittingObject?.Parent);
    }
    
    private void EnrichPhotometryDataFromPhotometricObject(Dial.PhotometrySuite.Core.Public.IPhotometryData photometryData, IUldPhotometricObject photometricObject)
    {
      photometryData.ChangeModel.Manufacturer = photometricObject.Manufacturer;
      photometryData.ChangeModel.Metadata.ReportNumber = photometricObject.MeasureProtocol;
      photometryData.ChangeModel.Metadata.Filename = photometricObject.Url;
      photometryData.ChangeModel.DirectRatios = photometricObject.DirectRatios;
      // The object's CorrectionFactor is stored as the conversion factor of the first LEO entry.
      photometryData.ChangeModel.Leos[0].Photometry.ConversionFactor = photometricObject.CorrectionFactor;
      photometryData.ChangeModel.Metadata.Tilt = photometricObject.MeasureTilt;
    }
    
    private void EnrichPhotometryDataFromLightEmittingObject(Dial.PhotometrySuite.Core.Public.IPhotometryData photometryData, IUldLightEmittingObject? leoItem)
    {
      if (leoItem == null) return;
      // Replaces the equipment list with one equipment per lamp data, in the same order.
      photometryData.ChangeModel.Equipments =
        leoItem.LampDatas.Select(ld => _factory.CreateEquipment(ld))
          .ToList();
      photometryData.ChangeModel.ProductName = leoItem.Name;
      // LEO dimensions are multiplied by 1000 when copied; for example, Size.X of 0.6 becomes a
      // Length of 600.
      photometryData.ChangeModel.Leos[0].Length = leoItem.Size.X * 1000;
      photometryData.ChangeModel.Leos[0].Width = leoItem.Size.Y * 1000;
      photometryData.ChangeModel.Leos[0].HeightC0 = leoItem.HeightC0 * 1000;
      photometryData.ChangeModel.Leos[0].HeightC90 = leoItem.HeightC90 * 1000;
      photometryData.ChangeModel.Leos[0].HeightC180 = leoItem.HeightC180 * 1000;
      photometryData.ChangeModel.Leos[0].HeightC270 = leoItem.HeightC270 * 1000;
    }
    
    private void EnrichPhotometryDataFromDataItem(Dial.PhotometrySuite.Core.Public.IPhotometryData photometryData, UnifiedLuminaireDataTools.Abstract.DataItem.IUldDataItem? dataItem)
    {
      if (dataItem == null) return;
      // Rectangular maps to Cuboid and Circular maps to CylindricalSymCAxis. Any other shape keeps
      // the geometry already in the change model.
      photometryData.ChangeModel.Geometry = dataItem.Shape switch
      {
        UnifiedLuminaireDataTools.Abstract.DataItem.Shape3dCodes.Rectangular => Dial.PhotometrySuite.Core.Public.LdtGeometry.Cuboid,
        UnifiedLuminaireDataTools.Abstract.DataItem.Shape3dCodes.Circular => Dial.PhotometrySuite.Core.Public.LdtGeometry.CylindricalSymCAxis,
        _ => photometryData.ChangeModel.Geometry
      };
      // The product number is taken from the first text entry's article number.
      photometryData.ChangeModel.ProductNumber = dataItem.Texts[0].ArticleNo;
      // Here Size.Y becomes Length and Size.X becomes Width, each multiplied by 1000, as is Size.Z
      // for Height.
      photometryData.ChangeModel.Length = dataItem.Size.Y * 1000;
      photometryData.ChangeModel.Width = dataItem.Size.X * 1000;
      photometryData.ChangeModel.Height = dataItem.Size.Z * 1000;
    }
    
    private Dial.PhotometrySuite.Charts.DataInterface.IPolarLdcSettings CreateDefaultSettings(int size)
    {
      var settings = _factory.CreatePolarSettings();
      // For example, a requested size of -5 or 0 produces a 100-unit canvas, while 300 is kept as
      // is.
      size = size <= 0 ? 100 : size;

      settings.Dimensions = new Dial.PhotometrySuite.Charts.DataInterface.CanvasSize(size);
      // Legend, angle labels, intensity values, unit and efficacy are all hidden, and frame and
      // coordinate lines are drawn 1 unit wide, which gives a bare diagram.
      settings.ShowLegend = false;
      settings.ShowAngles = false;
      settings.ShowIntensities = false;
      settings.ShowValueUnit = false;
      settings.ShowEfficacy = false;
      settings.FrameWidth = 1;
      settings.CoordSysWidth = 1;

      return settings;
    }

    /// <summary>
    /// Saves the created chart image directly through a GfxFactory for the same format; the image
    /// is disposed after saving.
    /// </summary>
    private static byte[] CreatePolarChartAsBitmap(Dial.PhotometrySuite.Charts.Public.IChart polarChart, Dial.PhotometrySuite.Gfx.Factory.GfxFormat format)
    {
      var factory = new Dial.PhotometrySuite.Gfx.Factory.GfxFactory(format);
      using (var bitmap = polarChart.Create(format))
        return factory.SaveToByteArray(bitmap);
    }

    /// <summary>
    /// Saves the ToString text of the image's wrapped bitmap rather than the image object; the
    /// image is disposed afterwards.
    /// </summary>
    private static byte[] CreatePolarChartAsString(Dial.PhotometrySuite.Charts.Public.IChart polarChart, Dial.PhotometrySuite.Gfx.Factory.GfxFormat format)
    {
      var factory = new Dial.PhotometrySuite.Gfx.Factory.GfxFactory(format);
      using (var bitmap = polarChart.Create(format))
        return factory.SaveToByteArray(bitmap.WrappedBitmap.ToString());
    }
  }
