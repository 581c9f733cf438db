/*
 * Numbers the four kinds of spectrum from 0 to 3.
 */
namespace M3DToolBox.Abstract.Enums;

public enum SpectrumType
{
    GenericSpectrum = 0,

    EmissionSpectrum = 1,

    BlackBodySpectrum = 2,

    ModifyingSpectrum = 3
}
