/*
 * Shows modal input dialogs built from data items and disposes each window after it closes; the
 * single-prompt overload wraps one text item and returns its value.
 */
using System.Windows.Forms;

namespace Fenvato.PopUpWindows.InputBox
{
    public static class InputBox
    {
        public static DialogResult Show(InputBoxData[] items, string windowTitle = "InputBox")
        {
            InputBoxInternal window = new(items) { Text = windowTitle };
            DialogResult res = window.ShowDialog();
            window.Dispose();
            return res;
        }

        public static string Show(string prompt, string defaultValue = "", string windowTitle = "InputBox")
        {
            TextInputBoxData dataItem = new(prompt, defaultValue);
            // The dialog result is ignored, so a cancelled dialog still returns the item's
            // StringValue.
            _ = Show([dataItem], windowTitle);
            return dataItem.StringValue;
        }
    }
}
