/*
 * Checks that choosing a language in the main window saves it and switches the texts, and that the
 * viewer checkbox stays hidden when the configuration does not allow changing it.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BriraRa.CaseLauncher.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void ChoosingALanguageSavesItAndRenewsTheTexts()
        {
            // Starting from German makes the choice of EN a real change, so SelectedIndexChanged
            // fires.
            Properties.Settings.Default.Language = "de";
            Setup.Configure("LanguageCanBeChangedByUser true");
            using (var form = new MainForm())
            {
                form.Show();
                var languages = (ComboBox)form.Controls["languageComboBox"];
                Assert.True(languages.Visible);
                Assert.Equal(new[] { "DE", "EN" }, languages.Items.Cast<string>().OrderBy(l => l));

                languages.SelectedItem = "EN";
                // Reload reads back the stored settings, so the assertion proves Save ran and not
                // only that the value was set in memory.
                Properties.Settings.Default.Reload();
                Assert.Equal("en", Properties.Settings.Default.Language);
                Assert.StartsWith("The Case Launcher is running.", form.Controls["runningInfoLabel"].Text);
                Assert.False(form.Controls["openViewerCheckBox"].Visible);
            }
        }
    }
}
