/*
 * Turns a bound Article into an ImageSource built from its picture file.
 * DatabaseAccess.LoadImageFile picks the file, which may be a reduced image, and returns null for
 * picture id 0. A non-article value, a missing file or any exception gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Dial.PlugInComponents.Model;
using Dial.PlugIns.Standard.Offline.DataAccess;

namespace Dial.PlugIns.Standard.Offline.Converter;

public class PictureIdToImageConverter : IValueConverter
{
    private readonly ImageSourceConverter _converter = new();
    private readonly DatabaseAccess _databaseAccess = DatabaseAccess.GetInstance();

    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        try
        {
            if(value is Article a)
            {
                // Exceptions that LoadImageFile logs and rethrows end up in the catch below.
                var imageFile = _databaseAccess.LoadImageFile(a.Picture, a.Database.InternalName);

                if(imageFile == null)
                {
                    return null;
                }

                return _converter.ConvertFrom(imageFile.BinaryContent);
            }

            return null;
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
