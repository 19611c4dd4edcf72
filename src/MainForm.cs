/*
 * Shows the window of the running launcher. The language list and the viewer checkbox appear only
 * when the configuration lets the user change them. Each change is saved to the user settings at
 * once, and a language change also reloads the language pack and refreshes the three texts. The
 * window also answers the broadcast from a second start by restoring and activating itself.
 */
using System;
using System.Windows.Forms;

namespace BriraRa.CaseLauncher
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();

            // The label and the combo box share one flag, so they are shown or hidden together.
            languageLabel.Visible = languageComboBox.Visible = ConfigManager.LanguageCanBeChangedByUser;
            languageComboBox.Items.AddRange(LanguageManager.GetPackages().ToArray());
            // Package names come back upper-cased (the tests see "DE" and "EN"), so the configured
            // language is upper-cased to match an item.
            languageComboBox.SelectedItem = ConfigManager.Language.ToUpper();
            // The handler is attached after the startup selection is set, so loading the window
            // neither saves the setting nor reloads the pack.
            languageComboBox.SelectedIndexChanged += LanguageComboBox_SelectedIndexChanged;

            openViewerCheckBox.Visible = ConfigManager.OpenViewerCanBeChangedByUser;
            openViewerCheckBox.Checked = ConfigManager.OpenViewer;
            // The handler is attached after the initial Checked value for the same reason, so
            // startup writes nothing back.
            openViewerCheckBox.CheckedChanged += OpenViewerCheckBox_CheckedChanged;

            SetTexts();
        }

        private void SetTexts()
        {
            runningInfoLabel.Text = LanguageManager.RunningInfoLabel;
            languageLabel.Text = LanguageManager.LanguageLabel;
            openViewerCheckBox.Text = LanguageManager.OpenViewerLabel;
        }

        private void LanguageComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The setting is stored lower-cased, so "EN" becomes "en". SetTexts runs after the
            // pack reloads, so the labels take the new pack's strings.
            Properties.Settings.Default.Language = languageComboBox.SelectedItem.ToString().ToLower();
            Properties.Settings.Default.Save();
            LanguageManager.LoadLanguagePack();
            SetTexts();
        }

        private void OpenViewerCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.OpenViewer = openViewerCheckBox.Checked;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// A second start broadcasts WM_SHOW_CASE_LAUNCHER; this window then comes back.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // A minimized window is restored to normal before Show and Activate bring it forward.
            if (m.Msg == NativeBroadcastHandler.WM_SHOW_CASE_LAUNCHER)
            {
                if (WindowState == FormWindowState.Minimized)
                {
                    WindowState = FormWindowState.Normal;
                }

                Show();
                Activate();
            }

            // Every message, this one included, still gets the default processing.
            base.WndProc(ref m);
        }
    }
}
