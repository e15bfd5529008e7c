/*
 * Shows text in a window either non-modally or as a dialog, with variants that pass true for the
 * third constructor argument exactly in the Monospace methods and for the fourth exactly in the
 * Editable ones. Dialog variants record the final text box contents in LastDialogText before
 * disposing the form.
 */
using System.Windows.Forms;

namespace Fenvato.PopUpWindows.TextDisplayForm;

public static class TextDisplayForm
{
    /// <summary>
    /// Null until the first dialog closes; the non-modal variants never update it.
    /// </summary>
    public static string LastDialogText { get; private set; }

    /// <summary>
    /// Returns at once; the form is not disposed here and stays open until the user closes it.
    /// </summary>
    private static void show_normal(TextBoxFormInternal form)
    {
        form.Show();
        form.BringToFront();
        form.Scroll();
    }
    
    private static DialogResult show_dialog(TextBoxFormInternal form)
    {
        form.Show();
        form.Scroll(); // It needs to scroll before block execution after calling ShowDialog()
        form.Hide(); // It need to hide first, It always shows on side on multi monitor setup
        // Blocks until the dialog closes.
        DialogResult res = form.ShowDialog();

        // Read before Dispose, so edits made in editable dialogs survive the form.
        LastDialogText = form.textBoxMain.Text;
        form.Dispose();
        
        return res;
    }

    public static void Show(string data, string title = "Text data")
        => show_normal(new TextBoxFormInternal(data, title, false, false));
    
    public static DialogResult ShowDialog(string data, string title = "Text data")
        => show_dialog(new TextBoxFormInternal(data, title, false, false));
    
    public static void ShowMonospace(string data, string title = "Text data")
        => show_normal(new TextBoxFormInternal(data, title, true, false));
    
    public static DialogResult ShowMonospaceDialog(string data, string title = "Text data")
        => show_dialog(new TextBoxFormInternal(data, title, true, false));

    public static void ShowEditable(string data, string title = "Text data")
        => show_normal(new TextBoxFormInternal(data, title, false, true));

    public static DialogResult ShowEditableDialog(string data, string title = "Text data")
        => show_dialog(new TextBoxFormInternal(data, title, false, true));

    public static void ShowEditableMonospace(string data, string title = "Text data")
        => show_normal(new TextBoxFormInternal(data, title, true, true));

    public static DialogResult ShowEditableMonospaceDialog(string data, string title = "Text data")
        => show_dialog(new TextBoxFormInternal(data, title, true, true));
}
