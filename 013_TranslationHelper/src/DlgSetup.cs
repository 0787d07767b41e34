using System;
using System.Drawing;
using System.Windows.Forms;

namespace TranslationHelper
{
    /// <summary>
    /// Edits the pot file, the locale folder, the project name and the ask-on-startup flag;
    /// OK saves them and returns DialogResult.OK.
    /// </summary>
    public class DlgSetup : Form
    {
        private TextBox txtPotFile;
        private TextBox txtLocaleFolder;
        private TextBox txtProjectName;
        private CheckBox chkAskOnStartup;
        private Button btnOK;
        private Button btnCancel;

        public DlgSetup()
        {
            InitializeComponent();

            txtPotFile.Text = LocalConfig.PotFile;
            txtLocaleFolder.Text = LocalConfig.LocaleFolder;
            txtProjectName.Text = LocalConfig.ProjectName;
            chkAskOnStartup.Checked = LocalConfig.AskForSetupOnStartup;
        }

        private void btnPotFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "Translation templates (*.pot)|*.pot|All files (*.*)|*.*";
                dlg.FileName = txtPotFile.Text;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    txtPotFile.Text = dlg.FileName;
                }
            }
        }

        private void btnLocaleFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.SelectedPath = txtLocaleFolder.Text;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    txtLocaleFolder.Text = dlg.SelectedPath;
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            LocalConfig.PotFile = txtPotFile.Text.Trim();
            LocalConfig.LocaleFolder = txtLocaleFolder.Text.Trim();
            LocalConfig.ProjectName = txtProjectName.Text.Trim();
            LocalConfig.AskForSetupOnStartup = chkAskOnStartup.Checked;
            LocalConfig.Save();
        }

        private TextBox AddRow(string label, int top, EventHandler browse)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, top + 3), AutoSize = true });
            TextBox box = new TextBox { Location = new Point(110, top), Width = browse == null ? 350 : 310 };
            Controls.Add(box);
            if (browse != null)
            {
                Button button = new Button { Text = "...", Location = new Point(425, top - 1), Size = new Size(35, 23) };
                button.Click += browse;
                Controls.Add(button);
            }

            return box;
        }

        private void InitializeComponent()
        {
            txtPotFile = AddRow("Pot file:", 12, btnPotFile_Click);
            txtLocaleFolder = AddRow("Locale folder:", 42, btnLocaleFolder_Click);
            txtProjectName = AddRow("Project name:", 72, null);
            chkAskOnStartup = new CheckBox { Text = "Ask for setup on startup", Location = new Point(110, 100), AutoSize = true };
            btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(304, 132), Size = new Size(75, 23) };
            btnOK.Click += btnOK_Click;
            btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(385, 132), Size = new Size(75, 23) };
            Controls.AddRange(new Control[] { chkAskOnStartup, btnOK, btnCancel });

            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(472, 167);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Translation Helper Setup";
        }
    }
}
