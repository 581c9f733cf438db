/*
 * Reports whether ULD export is enabled for the profile.
 */
namespace LuminaireDataTools.Abstracts;

public interface IRalnerenProfile
{
    bool IsUldExportEnabled();
}
