/*
 * Runs InputBoxInternal modally over the given rows and disposes it afterwards; the results come
 * back inside the row objects.
 */
using System.Windows.Forms;

namespace Fenvato.PopUpWindows
{
    public static class InputBox
    {
        public static DialogResult Show(InputBoxData[] items, string windowTitle = "InputBox")
        {
            var box = new InputBoxInternal(items) { Text = windowTitle };
            var res = box.ShowDialog();
            box.Dispose();
            return res;
        }

        public static string Show(string prompt, string defaultValue = "", string windowTitle = "InputBox")
        {
            var items = new[]{new TextInputBoxData(prompt, defaultValue)};
            // The dialog result is ignored: on Cancel the row is never written, so defaultValue is
            // returned.
            Show(items, windowTitle);
            return items[0].StringValue;
        }
    }
}
