/*
 * Declares one check on whether a nullable double counts as nonzero.
 */
namespace Dial.PlugIns.Standard.Offline.Abstractions;

public interface ICompareService
{
    bool IsNotZero(double? value);
}
