/*
 * Abstraction over Windows Forms message boxes; the longer overload also sets buttons and icon.
 */
using System.Windows.Forms;

namespace Dial.PlugIns.Standard.Offline.Abstractions;

public interface IMessageBoxService
{
    DialogResult Show(string messageText, string caption);
    DialogResult Show(string messageText, string caption, MessageBoxButtons button, MessageBoxIcon icon);
}
