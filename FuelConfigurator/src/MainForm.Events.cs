/*
 * Handles three main-form events: authorising locally by password, building the help and about
 * popup menu, and keeping the selected device in step with the selected row of the meters grid.
 * Authorisation goes through loginManager, which checks the code and then exposes the Allow* flags
 * that decide the message shown. The grid handler writes f2DevicesManager.SelectedDevice, which
 * the rest of the form reads.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;
using FuelConfigurator.Utils;
using Fenvato.PopUpWindows;
using Fenvato.PopUpWindows.InputBox;

namespace FuelConfigurator;

public partial class MainForm
{
    private void btAuthoriseLocal_Click(object sender, EventArgs e)
    {
        Logging.Logger.LogMethod(nameof(btAuthoriseLocal_Click));

        // Any access level above Client counts as already authorised, so the user must confirm and
        // is logged out before a new password is asked for. Cancelling keeps the current
        // authorisation.
        if (loginManager.CurrentAccessLevel > Login.LocalLoginManager.AccessLevel.Client)
        {
            if (MessageBoxPresets.ShowWarning("Ви вже авторизовані. Бажаєте видалити|змінити авторизацію?", MessageBoxButtons.OKCancel) != DialogResult.OK)
            {
                return;
            }

            loginManager.Logout();
        }

        var passwordInputBoxData = new PasswordInputBoxData("Пароль");
        var result = InputBox.Show(new InputBoxData[] { passwordInputBoxData }, "Авторизація");

        if (result != DialogResult.OK)
        {
            Logging.Logger.Log("Auth: operation cancelled");
            return;
        }

        // An empty password is dropped here without any message, the same way as a cancel.
        if (passwordInputBoxData.StringValue == string.Empty)
        {
            Logging.Logger.Log("Auth: empty password");
            return;
        }

        // CheckAccessCode only updates loginManager's state, and success is read back from the
        // flags below. AllowConfigTabs being false is the only path to the wrong-password error.
        loginManager.CheckAccessCode(passwordInputBoxData.StringValue);

        if (loginManager.AllowConfigTabs)
        {
            // Every successful level stores the remoteDBHandler data string in slot 0 first and
            // then writes the auth file.
            loginManager.SetStoredData(0, remoteDBHandler.ProduceDataString());
            loginManager.CreateAuthFile();

            // The flags are checked from the widest access down, so a code that enables
            // development shows only that message, even if it also enables calibration.
            if (loginManager.AllowDevelopmentFeatures)
            {
                Logging.Logger.Log("Auth: tabs and development unlocked");
                MessageBoxPresets.ShowInfo("Всі функції розброковані - активний режим розробки", MessageBoxButtons.OK);
                return;
            }

            if (loginManager.AllowCalibration)
            {
                Logging.Logger.Log("Auth: tabs and calibration unlocked");
                MessageBoxPresets.ShowInfo("Налаштування і калібровка розблоковані - активний функціонал виробництва", MessageBoxButtons.OK);
                return;
            }

            Logging.Logger.Log("Auth: tabs unlocked");
            MessageBoxPresets.ShowInfo("Вкладки налаштувань розблоковані", MessageBoxButtons.OK);
            return;
        }

        Logging.Logger.Log("Auth: wrong password");
        MessageBoxPresets.ShowError("Неправильний пароль", MessageBoxButtons.OK);
    }

    private void btAbout_Click(object sender, EventArgs e)
    {
        Logging.Logger.LogMethod(nameof(btAbout_Click));

        // The menu is rebuilt on every click, so local documents that appear or disappear between
        // clicks are reflected.
        contextMenuStrip.Items.Clear();

        // local files
        if (DocsHelper.TryGetLocalManualPath(out var manualPath))
        {
            // Each lambda captures its own out variable, so each item opens the path that was
            // found for it.
            contextMenuStrip.Items.Add(new ToolStripMenuItem("Опис конфігуратора", null, (_, _) => { Process.Start(manualPath); }));
        }

        if (DocsHelper.TryGetLocalProtocolPath(out var protocolPath))
        {
            contextMenuStrip.Items.Add(new ToolStripMenuItem("Протоколи зв'язку", null, (_, _) => { Process.Start(protocolPath); }));
        }

        if (DocsHelper.TryGetLocalChangelogPath(out var changelogPath))
        {
            contextMenuStrip.Items.Add(new ToolStripMenuItem("Історія змін", null, (_, _) => { Process.Start(changelogPath); }));
        }

        // The local-documents header and its trailing separator are added only when at least one
        // local file was found. The header is inserted at index 0, above the items already added.
        if (contextMenuStrip.Items.Count > 0)
        {
            contextMenuStrip.Items.Insert(0, new ToolStripLabel("- ЛОКАЛЬНІ ДОКУМЕНТИ -") { Enabled = false });
            contextMenuStrip.Items.Add(new ToolStripSeparator());
        }

        // online docs
        contextMenuStrip.Items.Add(new ToolStripLabel("- ОНЛАЙН РЕСУРСИ - ") { Enabled = false });
        contextMenuStrip.Items.Add(new ToolStripMenuItem("Головний сайт Fabrikam", null, (_, _) => { Process.Start(DocsHelper.GetMainSiteLink()); }));
        contextMenuStrip.Items.Add(new ToolStripMenuItem("Електронна пошта", null, (_, _) => { Process.Start(DocsHelper.GetSupportEmailLink()); }));
        contextMenuStrip.Items.Add(new ToolStripMenuItem("Опис конфігуратора", null, (_, _) => { Process.Start(DocsHelper.GetOnlineManualLink()); }));

        // about
        contextMenuStrip.Items.Add(new ToolStripSeparator());
        // The form's own icon is used as the image for this item.
        contextMenuStrip.Items.Add(new ToolStripMenuItem("Про програму...", Icon.ToBitmap(), (_, _) => ShowAboutBox()));

        // The menu opens at the current mouse position rather than being anchored to the button.
        contextMenuStrip.Show(MousePosition);
    }

    private async void dgvMeters_SelectionChanged(object sender, EventArgs e)
    {
        // SelectionChanged also fires when the selection is cleared, and with no cells there is
        // nothing to sync.
        if (dgvMeters.SelectedCells.Count == 0)
        {
            return;
        }

        // make sure that current deviceIndex is the same as selected
        var row = dgvMeters.SelectedCells[0].OwningRow;
        if (row.Index >= 0 && row.Index < f2DevicesManager.Devices.Count)
        {
            // Returning early when the row already maps to the selected device skips the title
            // update and logging when the event repeats for the same row.
            if (f2DevicesManager.Devices[row.Index].Equals(f2DevicesManager.SelectedDevice))
            {
                return;
            }

            f2DevicesManager.SelectedDevice = f2DevicesManager.Devices[row.Index];
        }
        else
        {
            // A row index outside Devices leaves the selection as it is and resets the title to
            // its static part.
            Logging.Logger.Log($"DeviceSelector: no device for row {row.Index}");
            Text = STATIC_NAME_PART;
            return;
        }

        // IsDeviceSelected is checked separately after the assignment, and a false result also
        // resets the title.
        if (!f2DevicesManager.IsDeviceSelected)
        {
            Logging.Logger.Log("DeviceSelector: can't find device");
            Text = STATIC_NAME_PART;
            return;
        }

        UpdateTitleText();

        if (!f2DevicesManager.SelectedDevice.HasSerialNumber)
        {
            // For a device that has not reported a serial number yet, the handler yields for 2 ms
            // before logging.
            await Task.Delay(1 * 2);
        }

        Logging.Logger.Log($"UI: Selected device {f2DevicesManager.SelectedDevice} in row {row.Index}");
    }
}
