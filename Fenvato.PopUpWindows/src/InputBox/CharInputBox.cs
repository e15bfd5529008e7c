/*
 * Shows a modal digit-only prompt and returns the typed char, or the default digit if the dialog
 * ends with anything but OK.
 */
using System;
using System.Windows.Forms;

namespace Fenvato.PopUpWindows.InputBox;

public static class CharInputBox
{
    public static char AskForNumber(string windowTitle = "InputBox", int defaultValue = 0)
    {
        // Only 0 to 9 fit in one char, so 7 yields '7'.
        if (defaultValue > 9 || defaultValue < 0) 
            throw new ArgumentException($"Default value {defaultValue} cannot be represented by one char");
        using CharInputBoxInternal window = new(PopUpWindows.CharInputBox.ExpectedCharType.Number) { Text = windowTitle};
        DialogResult res = window.ShowDialog();
        if (res is DialogResult.OK)
        {
            return window._resultChar;
        }
        else
        {
            return defaultValue.ToString()[0];
        }
    }
}
