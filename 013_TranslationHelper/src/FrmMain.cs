using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TranslationHelper
{
    /// <summary>
    /// Lists the messages of the pot file with their translations in the chosen locale's .po file
    /// (&lt;locale folder&gt;/&lt;locale&gt;/LC_MESSAGES/&lt;project&gt;.po), lets them be edited and saves them.
    /// </summary>
    public class FrmMain : Form
    {
        private ComboBox cmbLocale;
        private Button btnSave;
        private Button btnSetup;
        private DataGridView grdMessages;
        private OverviewStatus overviewStatus;
        private TextBox txtUsages;

        private SortedDictionary<string, MessageValue> messages;
        private LocalizationEntry currentLocale;

        public FrmMain()
        {
            InitializeComponent();
            LoadLocales();
        }

        private static string GetPoFile(LocalizationEntry locale)
        {
            return Path.Combine(Path.Combine(locale.FilePath, "LC_MESSAGES"), LocalConfig.ProjectName + ".po");
        }

        /// <summary>
        /// Each subfolder of the locale folder is a locale, named by the language in its .po header.
        /// </summary>
        private void LoadLocales()
        {
            Text = "Translation Helper - " + LocalConfig.ProjectName;
            currentLocale = null;
            cmbLocale.Items.Clear();
            if (Directory.Exists(LocalConfig.LocaleFolder))
            {
                foreach (string folder in Directory.GetDirectories(LocalConfig.LocaleFolder).OrderBy(f => f, StringComparer.Ordinal))
                {
                    LocalizationEntry locale = new LocalizationEntry(folder, string.Empty);
                    string poFile = GetPoFile(locale);
                    if (File.Exists(poFile))
                    {
                        locale.LanguageName = POTHelper.ReadPoLanguage(poFile);
                    }

                    cmbLocale.Items.Add(locale);
                }
            }

            if (cmbLocale.Items.Count > 0)
            {
                cmbLocale.SelectedIndex = 0;
            }
            else
            {
                LoadMessages(null);
            }
        }

        /// <summary>
        /// Reads the template, then fills in the translations that the locale's .po file holds.
        /// </summary>
        private void LoadMessages(LocalizationEntry locale)
        {
            currentLocale = locale;
            messages = new SortedDictionary<string, MessageValue>(new POTHelper.MessageKeyComparer());
            if (File.Exists(LocalConfig.PotFile))
            {
                POTHelper.ReadPoFile(LocalConfig.PotFile, messages);
            }

            if (locale != null && File.Exists(GetPoFile(locale)))
            {
                POTHelper.ReadPoFile(GetPoFile(locale), messages, true);
            }

            List<MessageValue> list = new List<MessageValue>(messages.Values);
            grdMessages.DataSource = new BindingList<MessageValue>(list);
            overviewStatus.DataSource = list;
            overviewStatus.TopOffset = grdMessages.ColumnHeadersHeight;
            btnSave.Enabled = locale != null;
        }

        private void SavePoFile()
        {
            string poFile = GetPoFile(currentLocale);
            Directory.CreateDirectory(Path.GetDirectoryName(poFile));
            string language = string.IsNullOrEmpty(currentLocale.LanguageName) ? currentLocale.LocaleName : currentLocale.LanguageName;
            POTHelper.WritePoFile(poFile, language, LocalConfig.ProjectName, messages);
            LoadMessages(currentLocale);
        }

        /// <summary>
        /// Offers to save edited entries; false when the user cancels.
        /// </summary>
        private bool SaveOrDiscard(MessageBoxButtons buttons)
        {
            grdMessages.EndEdit();
            if (currentLocale == null || !messages.Values.Any(m => m.IsEdited))
            {
                return true;
            }

            DialogResult answer = MessageBox.Show(this, "Save the changes to " + currentLocale + "?", Text, buttons, MessageBoxIcon.Question);
            if (answer == DialogResult.Yes)
            {
                SavePoFile();
            }

            return answer != DialogResult.Cancel;
        }

        private void cmbLocale_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbLocale.SelectedItem != currentLocale)
            {
                SaveOrDiscard(MessageBoxButtons.YesNo);
                LoadMessages(cmbLocale.SelectedItem as LocalizationEntry);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            grdMessages.EndEdit();
            if (currentLocale != null && messages.Values.Any(m => m.IsEdited))
            {
                SavePoFile();
            }
        }

        private void btnSetup_Click(object sender, EventArgs e)
        {
            using (DlgSetup dlg = new DlgSetup())
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    SaveOrDiscard(MessageBoxButtons.YesNo);
                    LoadLocales();
                }
            }
        }

        private void grdMessages_CurrentCellChanged(object sender, EventArgs e)
        {
            MessageValue message = grdMessages.CurrentRow == null ? null : grdMessages.CurrentRow.DataBoundItem as MessageValue;
            txtUsages.Text = message == null ? string.Empty : string.Join(Environment.NewLine, message.Usages);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = !SaveOrDiscard(MessageBoxButtons.YesNoCancel);
            base.OnFormClosing(e);
        }

        private static DataGridViewTextBoxColumn TextColumn(string header, string property, bool readOnly, DataGridViewAutoSizeColumnMode size)
        {
            return new DataGridViewTextBoxColumn { HeaderText = header, DataPropertyName = property, ReadOnly = readOnly, AutoSizeMode = size };
        }

        private void InitializeComponent()
        {
            cmbLocale = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 250 };
            cmbLocale.SelectedIndexChanged += cmbLocale_SelectedIndexChanged;
            btnSave = new Button { Text = "Save", AutoSize = true };
            btnSave.Click += btnSave_Click;
            btnSetup = new Button { Text = "Setup...", AutoSize = true };
            btnSetup.Click += btnSetup_Click;
            FlowLayoutPanel pnlTop = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32, Padding = new Padding(3) };
            pnlTop.Controls.Add(new Label { Text = "Locale:", AutoSize = true, Margin = new Padding(3, 7, 3, 0) });
            pnlTop.Controls.AddRange(new Control[] { cmbLocale, btnSave, btnSetup });

            grdMessages = new DataGridView
            {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            };
            grdMessages.Columns.Add(new DataGridViewImageColumn { HeaderText = string.Empty, DataPropertyName = "Status", ReadOnly = true, Width = 24, ValuesAreIcons = LocalConfig.IsWindows });
            grdMessages.Columns.Add(TextColumn("Context", "Context", true, DataGridViewAutoSizeColumnMode.AllCells));
            grdMessages.Columns.Add(TextColumn("Message", "FormattedMessage", true, DataGridViewAutoSizeColumnMode.Fill));
            grdMessages.Columns.Add(TextColumn("Translation", "FormattedTranslation", false, DataGridViewAutoSizeColumnMode.Fill));
            grdMessages.Columns.Add(TextColumn("Line", "TranslationLine", true, DataGridViewAutoSizeColumnMode.AllCells));
            grdMessages.CurrentCellChanged += grdMessages_CurrentCellChanged;

            overviewStatus = new OverviewStatus { Dock = DockStyle.Right, Width = 12 };
            txtUsages = new TextBox { Dock = DockStyle.Bottom, Height = 80, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

            // Docking goes from the last control added to the first, so the grid fills what is left.
            Controls.AddRange(new Control[] { grdMessages, overviewStatus, txtUsages, pnlTop });
            ClientSize = new Size(900, 600);
            StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
