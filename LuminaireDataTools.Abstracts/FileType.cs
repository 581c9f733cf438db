namespace LuminaireDataTools.Abstracts;

/// <summary>
/// What a file holds: a product (ULD, SLD) or one of the photometry formats.
/// </summary>
public enum FileType
{
    Unknown,
    FileNotExists,
    ULD,
    SLD,
    Eulumdat,
    Eulumdat2,
    Ies,
    CibseTm14,
    Ltli
}
