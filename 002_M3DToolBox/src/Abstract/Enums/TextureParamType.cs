/*
 * Names two texture parameter kinds numbered from 1, so the second is 2.
 */
namespace M3DToolBox.Abstract.Enums;

public enum TextureParamType
{
    TextureParamMaterial = 1,

    TextureParamSpectrum
}
