/*
 * Declares showing a message box that returns a Windows Forms DialogResult; one overload also sets
 * the buttons and icon.
 */
using System.Windows.Forms;

namespace Dial.PlugIns.Standard.Offline.Abstractions;

public interface IMessageBoxService
{
    DialogResult Show(string messageText, string caption);
    DialogResult Show(string messageText, string caption, MessageBoxButtons button, MessageBoxIcon icon);
}
