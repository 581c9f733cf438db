/*
 * Contract for a tool that takes a manufacturer name and logo bytes, loads side bar content and
 * opens views.
 */
namespace Structure
{
    using System.ComponentModel;

    public interface ITool
    {
        void SetManufName(string name);

        void SetManufLogo(byte[] content);

        void LoadContent(string sideBarIdentifier, CancelEventArgs e);

        void ActivateSideBarItems();

        void LoadLuminaireManagementWithRegionTab();
    }
}
