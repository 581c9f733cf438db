/*
 * Contract to check for plug-in updates and to apply them all.
 */
namespace Dial.PlugIns.Standard.Offline.Abstractions.Updater;

public interface IPlugInUpdater
{
    void CheckForUpdates();

    void UpdateAll();
}
