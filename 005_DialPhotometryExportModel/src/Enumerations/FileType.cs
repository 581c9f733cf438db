/*
 * Export format selector; Both sets every bit, so it contains Ldt and Ies.
 */
namespace Dial.PhotometryExport.Model.Enumerations;

[Flags]
public enum FileType : ushort
{
    Both = ushort.MaxValue,
    Ldt = 1,
    Ies = 2,
}
