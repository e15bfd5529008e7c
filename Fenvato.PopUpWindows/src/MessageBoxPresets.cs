/*
 * Wraps MessageBox.Show in error, warning and info presets, each pairing a fixed icon with either
 * a default caption matching the severity or a caller-supplied title.
 */
using System.Windows.Forms;

namespace Fenvato.PopUpWindows
{
    public static class MessageBoxPresets
    {
        /// <summary>
        /// The returned DialogResult tells which button closed the box.
        /// </summary>
        public static DialogResult ShowError(string text, MessageBoxButtons buttons = MessageBoxButtons.OK)
            => MessageBox.Show(text, "Error", buttons, MessageBoxIcon.Error);
        public static DialogResult ShowError(string text, string title, MessageBoxButtons buttons = MessageBoxButtons.OK)
            => MessageBox.Show(text, title, buttons, MessageBoxIcon.Error);
        
        /// <summary>
        /// Warnings default to OK and Cancel buttons, while errors and info default to OK alone, so
        /// callers should check the returned result for Cancel.
        /// </summary>
        public static DialogResult ShowWarning(string text, MessageBoxButtons buttons = MessageBoxButtons.OKCancel)
            => MessageBox.Show(text, "Warning", buttons, MessageBoxIcon.Exclamation);
        public static DialogResult ShowWarning(string text, string title, MessageBoxButtons buttons = MessageBoxButtons.OKCancel)
            => MessageBox.Show(text, title, buttons, MessageBoxIcon.Exclamation);
        
        public static DialogResult ShowInfo(string text, MessageBoxButtons buttons = MessageBoxButtons.OK)
            => MessageBox.Show(text, "Info", buttons, MessageBoxIcon.Information);
        public static DialogResult ShowInfo(string text, string title, MessageBoxButtons buttons = MessageBoxButtons.OK)
            => MessageBox.Show(text, title, buttons, MessageBoxIcon.Information);
    }
}
