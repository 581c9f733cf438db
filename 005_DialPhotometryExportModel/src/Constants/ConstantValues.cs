/*
 * Fixed message texts for errors and aborted parsing. Because they are const fields, their values
 * are compiled into each caller, so any edit takes effect only once those callers are rebuilt.
 */
namespace Dial.PhotometryExport.Model.Constants;
public static class ConstantValues
{
    public const string Shape3DNotDefinedErrorMessage =
        "Shape3D is not defined for the current data item.";

    public const string OperatingSystemNotSupportedMessage =
        "The current operation system is not supported. Only Windows and UNIX based operating systems are supported.";

    public const string InvalidFileTypeFlagMessage =
        "Invalid file-type flag detected; Parsing aborted.";

    public const string ArticleMayNotBeNullMessage =
        "Article may not be null; Parsing aborted.";
    
    public const string InvalidLogFilePath =
        "Log file path is invalid.";
}
