/*
 * Passes message box requests straight to the Windows Forms MessageBox.Show overloads through
 * IMessageBoxService, so callers such as PlugInUpdater can swap in a test double.
 */
using Dial.PlugIns.Standard.Offline.Abstractions;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace Dial.PlugIns.Standard.Offline.Services
{
    [ExcludeFromCodeCoverage]
    public class MessageBoxService : IMessageBoxService
    {
        /// <summary>
        /// Returns the button the user pressed, which the caller compares against DialogResult
        /// values.
        /// </summary>
        public DialogResult Show(string messageText, string caption, MessageBoxButtons button, MessageBoxIcon icon)
        {
            return MessageBox.Show(messageText, caption, button, icon);
        }

        public DialogResult Show(string messageText, string caption)
        {
            return MessageBox.Show(messageText, caption);
        }
    }
}
