/*
 * Answers whether Ralneren is running and returns a corrected manufacturer name.
 */
namespace LuminaireDataTools.Abstracts;

public interface IPluginHelper
{
    bool IsRalnerenRunning();
    string GetCorrectManufacturerName(string name);
}
