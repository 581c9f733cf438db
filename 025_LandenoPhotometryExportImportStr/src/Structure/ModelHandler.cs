using Dial.Infrastructure.Logging;
using M3DToolBox.Abstract;
using M3DToolBox.Impl;

namespace Dial.PhotometryExport.Import.Structure.Structure;

/// <summary>
/// Reads the 3D models of an article: its M4D and the M3D of a data item. No content gives null; a
/// model that cannot be read, or one without a data item, is logged and gives null too, so the
/// geometry falls back to the structure's own sizes.
/// </summary>
public class ModelHandler
{
    private readonly ILogger _logger;

    public ModelHandler(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateForType<ModelHandler>();
    }

    public IM4dDescr LoadM4DDescr(byte[] content, string articleIdentifier)
    {
        if (content == null || content.Length == 0)
        {
            return null;
        }

        try
        {
            var m4dDescr = new M4dDescr();
            m4dDescr.LoadFile(content);
            return m4dDescr;
        }
        catch (Exception ex)
        {
            _logger.Error($"The M4D of article '{articleIdentifier}' could not be read: {ex.Message}");
            return null;
        }
    }

    public IM3dDescr LoadM3DDescr(byte[] content, string articleIdentifier)
    {
        if (content == null || content.Length == 0)
        {
            return null;
        }

        try
        {
            var m3dDescr = new M3dDescr((IM4dDescr)null);
            m3dDescr.LoadFile(content);
            if (m3dDescr.DataItem != null)
            {
                return m3dDescr;
            }

            _logger.Error($"The M3D of article '{articleIdentifier}' has no data item.");
        }
        catch (Exception ex)
        {
            _logger.Error($"An M3D of article '{articleIdentifier}' could not be read: {ex.Message}");
        }

        return null;
    }

    /// <summary>
    /// The M4D part named like the data item's geometry part (exact match), or null.
    /// </summary>
    public IM3dDescr GetMatchingDataItemDescr(IM4dDescr m4dDescr, string partName)
    {
        return m4dDescr?.DataItems.FirstOrDefault(dataItem => dataItem.Name == partName && dataItem.DataItem != null);
    }
}
