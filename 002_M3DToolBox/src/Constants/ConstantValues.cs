/*
 * Collects shared constants: format version numbers, geometry header strings, entry and attribute
 * key names, numeric tolerances and limits, error messages and default sizes.
 */
namespace M3DToolBox.Constants;

internal static class ConstantValues
{
    /// <summary>
    /// 65536 is 1 shifted left by 16 bits and 131072 is 2 shifted left by 16, so the two versions
    /// differ only in the upper 16 bits.
    /// </summary>
    internal const int FirstM3DVersion = 65536;
    internal const int CurrentM3DVersion = 131072;
    internal const string DlxHuddleGeometryHeader = "DlxHuddleGeom";
    /// <summary>
    /// The five SAT headers share the same text after their leading number, trailing spaces
    /// included.
    /// </summary>
    internal const string SatGeometryHeader1_6 = "106 0 1 0           ";
    internal const string SatGeometryHeader2_1 = "201 0 1 0           ";
    internal const string SatGeometryHeader4_0 = "400 0 1 0           ";
    internal const string SatGeometryHeader5_0 = "500 0 1 0           ";
    internal const string SatGeometryHeader6_0 = "600 0 1 0           ";
    internal const string VersionKey = "Version";
    internal const string LesTag = "LES_Attribute-dlx-attrib";
    internal const string TextureTag = "TextureParams_Attribute-dlx-attrib";
    /// <summary>
    /// Holds the same single newline as NewLineString, but as the char array that String.Split
    /// overloads take.
    /// </summary>
    internal static readonly char[] NewLineArray = new[] { '\n' };
    internal const string NewLineString = "\n";
    internal const string TexturePrefix = "Texture";
    internal const string AttributesKey = "Attributes";
    internal const string SatvolumeKey = "SATVolume";
    internal const string RotateparamsKey = "RotateParams";
    internal const string TransformationKey = "TransformationData";
    internal const string LightemittingObjKey = "LightEmittingObjData";
    internal const string PreviewsKey = "Previews";
    internal const string TexturemanKey = "TextureMan";
    internal const string ParamsKey = "Params";
    internal const string BitmapKey = "Bitmap";
    internal const string DataItemKey = "DataItem";
    internal const string DataItemsKey = "DataItems";
    internal const string DataItemsDirectoryKey = "DataItemDirectory";
    /// <summary>
    /// DEpsilon, at 0.0001, is a tenth of DEpsilonSmall, at 0.001.
    /// </summary>
    internal const double DEpsilon = 0.0001;
    internal const double DEpsilonSmall = 0.001;
    /// <summary>
    /// 255.0 is the largest byte value, held as a double.
    /// </summary>
    internal const double DByteMax = 255.0;
    internal const ushort Dx4Major = 4;
    internal const ushort Dx4Minor = 1100;
    /// <summary>
    /// These count bits, not bytes: 8 for one byte and 16 for two.
    /// </summary>
    internal const int LengthOf1Byte = 8;
    internal const int LengthOf2Bytes = 16;
    /// <summary>
    /// Together these two constants give texture version 1.3.
    /// </summary>
    internal const ushort TextureVersionMajor = 1;
    internal const ushort TextureVersionMinor = 3;
    internal const string ParsingErrorMessage = "Parsing error";
    internal const string UnknownEntryMessage = "Unknown entry";
    internal const string InvalidHuddleHeaderVersionMessage = "Invalid version in huddle header found";
    internal const string EndOfStreamErrorMessage = "Stream can not be read end of data";
    internal const string NoM3DContentMessage = "File does not contain an M3D";
    internal const string NoM4DContentMessage = "File does not contain an M4D";
    internal const string M4DDoesNotContainDataItemsMessage = "M4D does not contain any dataitem";
    internal const string CFWrapperIncompleteMessage = "OpenMCDFWrapper does not support this operation";
    internal const string NoImageMessage = "Operation failed, image could not be read";
    internal const string MissingPixelsMessage = "Image file has no pixels";
    /// <summary>
    /// X8 formats an integer as eight upper-case hex digits with leading zeros, so 255 becomes
    /// 000000FF.
    /// </summary>
    internal static string HexFormatString = "X8";
    /// <summary>
    /// The default preview size of 64 is a quarter of the default picture size of 256.
    /// </summary>
    internal const int DefaultPictureSize = 256;
    internal const int DefaultPreviewSize = 64;
}
