using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FenreNia.Screens
{
    /// <summary>
    /// A user's name, OCSP use and auto-sign folder. OK is enabled for a non-empty name, and when
    /// editing only once something has changed.
    /// </summary>
    public class ChangeUserSettingsForm : Form
    {
        private string _initialName;
        private bool _initialEnableOcsp;
        private string _initialAutoSignDirectory;

        public bool IsNewUserMode { get; set; }

        public ChangeUserSettingsForm()
        {
            InitializeComponent();
        }

        public void SetSettings(string name, bool enableOcsp, string autoSignDirectory)
        {
            _initialName = name ?? "";
            _initialEnableOcsp = enableOcsp;
            _initialAutoSignDirectory = autoSignDirectory ?? "";

            UserNameTextBox.Text = _initialName;
            EnableOcspCheckBox.Checked = enableOcsp;
            AutoSignDirectoryTextBox.Text = _initialAutoSignDirectory;
            ProcessSettingsChanged();
        }

        public void ProcessSettingsChanged()
        {
            var isChanged = UserNameTextBox.Text != _initialName
                            || EnableOcspCheckBox.Checked != _initialEnableOcsp
                            || AutoSignDirectoryTextBox.Text != _initialAutoSignDirectory;

            SaveButton.Text = IsNewUserMode ? "Створити" : "Зберегти";
            SaveButton.Enabled = !string.IsNullOrWhiteSpace(UserNameTextBox.Text) && (IsNewUserMode || isChanged);
        }

        public (string, bool, string) GetSettings()
        {
            var autoSignDirectory = string.IsNullOrWhiteSpace(AutoSignDirectoryTextBox.Text) ? null : AutoSignDirectoryTextBox.Text;
            return (UserNameTextBox.Text.Trim(), EnableOcspCheckBox.Checked, autoSignDirectory);
        }

        private void Settings_Changed(object sender, EventArgs e)
        {
            ProcessSettingsChanged();
        }

        private void SelectAutoSignDirectoryButton_Click(object sender, EventArgs e)
        {
            AutoSignDirectoryDialog.SelectedPath = AutoSignDirectoryTextBox.Text;
            if (AutoSignDirectoryDialog.ShowDialog() == DialogResult.OK)
                AutoSignDirectoryTextBox.Text = AutoSignDirectoryDialog.SelectedPath;
        }

        private IContainer components;
        private TableLayoutPanel SettingsLayout;
        private Label UserNameLabel;
        private TextBox UserNameTextBox;
        private CheckBox EnableOcspCheckBox;
        private Label AutoSignDirectoryLabel;
        private TextBox AutoSignDirectoryTextBox;
        private Button SelectAutoSignDirectoryButton;
        private FlowLayoutPanel ButtonsPanel;
        private Button SaveButton;
        private Button CancelDialogButton;
        private FolderBrowserDialog AutoSignDirectoryDialog;
        private ToolTip ButtonToolTip;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            SettingsLayout = new TableLayoutPanel();
            UserNameLabel = new Label();
            UserNameTextBox = new TextBox();
            EnableOcspCheckBox = new CheckBox();
            AutoSignDirectoryLabel = new Label();
            AutoSignDirectoryTextBox = new TextBox();
            SelectAutoSignDirectoryButton = new Button();
            ButtonsPanel = new FlowLayoutPanel();
            SaveButton = new Button();
            CancelDialogButton = new Button();
            AutoSignDirectoryDialog = new FolderBrowserDialog();
            ButtonToolTip = new ToolTip(components);
            SettingsLayout.SuspendLayout();
            ButtonsPanel.SuspendLayout();
            SuspendLayout();
            SettingsLayout.ColumnCount = 3;
            SettingsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120f));
            SettingsLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            SettingsLayout.ColumnStyles.Add(new ColumnStyle());
            SettingsLayout.Controls.Add(UserNameLabel, 0, 0);
            SettingsLayout.Controls.Add(UserNameTextBox, 1, 0);
            SettingsLayout.Controls.Add(EnableOcspCheckBox, 1, 1);
            SettingsLayout.Controls.Add(AutoSignDirectoryLabel, 0, 2);
            SettingsLayout.Controls.Add(AutoSignDirectoryTextBox, 1, 2);
            SettingsLayout.Controls.Add(SelectAutoSignDirectoryButton, 2, 2);
            SettingsLayout.Controls.Add(ButtonsPanel, 0, 3);
            SettingsLayout.Dock = DockStyle.Fill;
            SettingsLayout.Name = "SettingsLayout";
            SettingsLayout.RowCount = 4;
            SettingsLayout.RowStyles.Add(new RowStyle());
            SettingsLayout.RowStyles.Add(new RowStyle());
            SettingsLayout.RowStyles.Add(new RowStyle());
            SettingsLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            SettingsLayout.TabIndex = 0;
            UserNameLabel.Dock = DockStyle.Fill;
            UserNameLabel.Name = "UserNameLabel";
            UserNameLabel.Text = "Ім'я користувача";
            UserNameLabel.TextAlign = ContentAlignment.MiddleLeft;
            SettingsLayout.SetColumnSpan(UserNameTextBox, 2);
            UserNameTextBox.Dock = DockStyle.Fill;
            UserNameTextBox.Name = "UserNameTextBox";
            UserNameTextBox.TabIndex = 1;
            UserNameTextBox.TextChanged += Settings_Changed;
            SettingsLayout.SetColumnSpan(EnableOcspCheckBox, 2);
            EnableOcspCheckBox.AutoSize = true;
            EnableOcspCheckBox.Name = "EnableOcspCheckBox";
            EnableOcspCheckBox.TabIndex = 2;
            EnableOcspCheckBox.Text = "Використовувати OCSP-сервер";
            EnableOcspCheckBox.UseVisualStyleBackColor = true;
            EnableOcspCheckBox.CheckedChanged += Settings_Changed;
            AutoSignDirectoryLabel.Dock = DockStyle.Fill;
            AutoSignDirectoryLabel.Name = "AutoSignDirectoryLabel";
            AutoSignDirectoryLabel.Text = "Папка автопідпису";
            AutoSignDirectoryLabel.TextAlign = ContentAlignment.MiddleLeft;
            AutoSignDirectoryTextBox.Dock = DockStyle.Fill;
            AutoSignDirectoryTextBox.Name = "AutoSignDirectoryTextBox";
            AutoSignDirectoryTextBox.TabIndex = 3;
            AutoSignDirectoryTextBox.TextChanged += Settings_Changed;
            SelectAutoSignDirectoryButton.Name = "SelectAutoSignDirectoryButton";
            SelectAutoSignDirectoryButton.Size = new Size(30, 23);
            SelectAutoSignDirectoryButton.TabIndex = 4;
            SelectAutoSignDirectoryButton.Text = "...";
            ButtonToolTip.SetToolTip(SelectAutoSignDirectoryButton, "Обрати папку, файли *.ehs якої підписуються автоматично");
            SelectAutoSignDirectoryButton.UseVisualStyleBackColor = true;
            SelectAutoSignDirectoryButton.Click += SelectAutoSignDirectoryButton_Click;
            SettingsLayout.SetColumnSpan(ButtonsPanel, 3);
            ButtonsPanel.Controls.Add(CancelDialogButton);
            ButtonsPanel.Controls.Add(SaveButton);
            ButtonsPanel.Dock = DockStyle.Fill;
            ButtonsPanel.FlowDirection = FlowDirection.RightToLeft;
            ButtonsPanel.Name = "ButtonsPanel";
            SaveButton.DialogResult = DialogResult.OK;
            SaveButton.Name = "SaveButton";
            SaveButton.Size = new Size(90, 23);
            SaveButton.TabIndex = 5;
            SaveButton.Text = "Зберегти";
            SaveButton.UseVisualStyleBackColor = true;
            CancelDialogButton.DialogResult = DialogResult.Cancel;
            CancelDialogButton.Name = "CancelDialogButton";
            CancelDialogButton.Size = new Size(90, 23);
            CancelDialogButton.TabIndex = 6;
            CancelDialogButton.Text = "Скасувати";
            CancelDialogButton.UseVisualStyleBackColor = true;
            AcceptButton = SaveButton;
            CancelButton = CancelDialogButton;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(460, 130);
            Controls.Add(SettingsLayout);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ChangeUserSettingsForm";
            Padding = new Padding(3);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Налаштування користувача";
            SettingsLayout.ResumeLayout(false);
            SettingsLayout.PerformLayout();
            ButtonsPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
