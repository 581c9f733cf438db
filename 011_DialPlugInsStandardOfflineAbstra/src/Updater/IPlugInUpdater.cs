namespace Dial.PlugIns.Standard.Offline.Abstractions.Updater
{
    public interface IPlugInUpdater
    {
        /// <summary>
        /// Distinct from UpdateAll, the member documented as updating all offline plug-ins.
        /// </summary>
        void CheckForUpdates();
        /// <summary>
        /// Update all offline plugins
        /// </summary>
        void UpdateAll();
    }
}
