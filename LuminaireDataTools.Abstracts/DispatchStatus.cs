namespace LuminaireDataTools.Abstracts;

/// <summary>
/// The outcome of sending a product to RalneRen.
/// </summary>
public enum DispatchStatus
{
    Sent,
    Failed,
    NoProduct,
    InvalidProduct,
    RalnerenNotRunning
}
