using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FuelConfigurator.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void C1_Start_shows_the_window_and_closing_saves_settings_and_log()
        {
            string dir;
            using (var app = new FcApp())
            {
                dir = app.Dir;
                Assert.StartsWith("M2M Fuel Configurator " + typeof(MainForm).Assembly.GetName().Version.ToString(3), app.Do(() => app.Form.Text));
                FcApp.WaitFor(() => app.Do(() => app.Get<ComboBox>("cmbComList").Items.Count) > 0, 5000, "COM list");
                Assert.True(Directory.Exists(Path.Combine(dir, "Logs")));
                app.Close();
                Assert.True(File.Exists(Path.Combine(dir, "UserData", "settings.json")));
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(dir, "Logs"), "*.zip"));
            }
        }
    }
}
