/*
 * Renders an article's photometry file as a small polar chart image for WPF bindings. It resolves
 * the article's database through the shared DatabaseAccess instance, reads the file named by the
 * article's Ldc id, parses it, and draws a square chart with most labels turned off. The PNG bytes
 * are then turned into an ImageSource. A missing article, an Ldc of 0, an unknown database or any
 * exception all give null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using Dial.PhotometrySuite.Charts.DataInterface;
using Dial.PhotometrySuite.Charts.Module;
using Dial.PhotometrySuite.Gfx.Factory;
using static Dial.PhotometrySuite.Import.Module;
using Dial.PlugInComponents.Model;
using Dial.PlugIns.Standard.Offline.DataAccess;

namespace Dial.PlugIns.Standard.Offline.Converter;

public class LdcIdToImageConverter : IValueConverter
{
    private readonly ImageSourceConverter _converter = new();
    private readonly DatabaseAccess _databaseAccess = DatabaseAccess.GetInstance();
    private readonly GfxFactory _gfxFactory = new(GfxFormat.Png);

    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        try
        {
            Article? article = value as Article;
            if(article is null)
            {
                return null;
            }
            int ldcValue = article.Ldc;
            if(ldcValue == 0)
            {
                return null;
            }

            var width = 200;

            if(parameter is not null)
            {
                // A ConverterParameter such as "120" gives a 120×120 chart, and none gives
                // 200×200; a value Convert.ToInt32 cannot parse throws and ends in the catch
                // below.
                width = System.Convert.ToInt32(parameter);
            }

            var dba = _databaseAccess.GetDba(article.Database.InternalName);
            if(dba == null)
                return null;
            var ldcSource = dba.GetFile(ldcValue, true, false);

            using var stream = new MemoryStream(ldcSource.BinaryContent);

            var ldc = CreatePhotometryParser().Parse(stream, false, 0.05);
            IPolarLdcSettings settings = ChartSettings.CreateForPolarLdc();
            settings.ShowPlanesLegend = false;
            settings.ShowEfficacy = false;
            settings.ShowEfficiency = false;
            settings.ShowAngles = false;
            settings.ShowIntensities = false;
            settings.ShowLegend = false;
            settings.DrawFrame = false;
            // Width is used for both sides, so the chart is always square.
            settings.Dimensions = new CanvasSize(width, width);
            var chart = Charts.CreatePolarLdcChart(ldc, settings);

            var b64Ldc = _gfxFactory.SaveToByteArray(chart.Create(GfxFormat.Png));

            // ImageSourceConverter decodes the PNG byte array into a bindable ImageSource.
            return _converter.ConvertFrom(b64Ldc);
        }
        catch(Exception)
        {
            return null;
        }

    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
