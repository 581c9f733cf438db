using Dial.PhotometryExport.Model;
using Structure;

namespace Dial.PhotometryExport.Import.Structure.Structure;

/// <summary>
/// Fills photometry, C-plane heights, light source and equipment data of the file models from the
/// structure's lamp data. Heights, like the other sizes, are scaled by 1000 (m to mm).
/// </summary>
public class LightSourceHandler
{
    /// <summary>
    /// A lamp option has its own distribution only when both the surface and the option's
    /// equipment let the lamp override the photometry: then the equipment's photometry file, else
    /// the lamp's. Otherwise, or with neither file, the surface's LDC.
    /// </summary>
    public byte[] GetPhotometricData(LEO leo, LampData lampData)
    {
        if (leo.LightEmittingSurface.LampCanOverridePhotometry && lampData.Equip.LampCanOverridePhotometry)
        {
            var photometryFile = lampData.Equip.PhotometryFile ?? lampData.Lamp?.PhotometryFile;
            if (photometryFile != null)
            {
                return photometryFile.BinaryContent;
            }
        }

        return leo.LightEmittingSurface.LDC.BinaryContent;
    }

    /// <summary>
    /// Without heights on the surface the model keeps 0 in all four planes.
    /// </summary>
    public void LoadCHeights(LEO leo, PhotometryFileModel fileModel)
    {
        var heights = leo.LightEmittingSurface.CHeights;
        if (heights == null)
        {
            return;
        }

        fileModel.HeightC0 = heights.HeightC0 * 1000;
        fileModel.HeightC90 = heights.HeightC90 * 1000;
        fileModel.HeightC180 = heights.HeightC180 * 1000;
        fileModel.HeightC270 = heights.HeightC270 * 1000;
    }

    public void LoadLightSourceInformation(LampData lampData, EquipmentModel equipModel)
    {
        LoadLamp(lampData.Lamp, equipModel);
    }

    public void LoadEquipmentInformation(LampData lampData, EquipmentModel equipModel)
    {
        equipModel.NumberOfLightSources = lampData.Equip.NoLamps;
        equipModel.TotalSystemPower = lampData.Equip.TotalLoad;
    }

    /// <summary>
    /// A channel whose lamp has its own photometry gets its own model: a clone of the module's
    /// model (carrying the channel's path) with that photometry and one equipment of the channel's
    /// lamp. Any other channel adds its lamp to the module's equipment, fluxes and powers summed,
    /// in the module's model.
    /// </summary>
    public void LoadChannel(
        Module module,
        Channel channel,
        EquipmentModel equipModel,
        PhotometryFileModel fileModel,
        HashSet<PhotometryFileModel> fileModels,
        byte[] photometricData,
        int noLamps)
    {
        if (channel.Lamp.PhotometryFile != null)
        {
            var channelModel = fileModel.Clone();
            channelModel.PhotometryData = channel.Lamp.PhotometryFile.BinaryContent;
            var channelEquipment = new EquipmentModel { NumberOfLightSources = noLamps };
            LoadLamp(channel.Lamp, channelEquipment);
            channelModel.EquipmentModels.Add(channelEquipment);
            fileModels.Add(channelModel);
            return;
        }

        var flux = equipModel.LampFlux + channel.Lamp.LampData.Flux;
        var power = equipModel.LampPower + channel.Lamp.LampData.Power;
        LoadLamp(channel.Lamp, equipModel);
        equipModel.LampFlux = flux;
        equipModel.LampPower = power;
        equipModel.NumberOfLightSources = noLamps;
        fileModel.PhotometryData = photometricData;
        fileModels.Add(fileModel);
    }

    private static void LoadLamp(LampGeometry lamp, EquipmentModel equipModel)
    {
        equipModel.LampName = lamp.GetName();
        equipModel.LampFlux = lamp.LampData.Flux;
        equipModel.LampPower = lamp.LampData.Power;
        equipModel.ColorRenderingIndex = lamp.LampData.ColorIndex;
        equipModel.ColorTemperature = lamp.LampData.ColorTemperature ?? string.Empty;
        equipModel.IlcosDesignation = lamp.LampData.ILCOS ?? string.Empty;
        equipModel.LampType = lamp.LampData.CIELampType;
    }
}
