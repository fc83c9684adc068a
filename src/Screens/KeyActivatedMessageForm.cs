using System.Drawing;
using System.Windows.Forms;

namespace FenreNia.Screens
{
    /// <summary>
    /// Tells that the key is active; OK sends the main window to the tray.
    /// </summary>
    public class KeyActivatedMessageForm : Form
    {
        public KeyActivatedMessageForm()
        {
            InitializeComponent();
        }

        private Label MessageLabel;
        private Button OkButton;

        private void InitializeComponent()
        {
            MessageLabel = new Label();
            OkButton = new Button();
            SuspendLayout();
            MessageLabel.Dock = DockStyle.Top;
            MessageLabel.Name = "MessageLabel";
            MessageLabel.Padding = new Padding(10);
            MessageLabel.Size = new Size(400, 70);
            MessageLabel.Text = "Ключ активовано. TelreRo Signer продовжить роботу в системному треї: " +
                                "подвійне натискання на його значок відкриє вікно програми.";
            MessageLabel.TextAlign = ContentAlignment.MiddleLeft;
            OkButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            OkButton.DialogResult = DialogResult.OK;
            OkButton.Location = new Point(315, 80);
            OkButton.Name = "OkButton";
            OkButton.Size = new Size(80, 23);
            OkButton.TabIndex = 0;
            OkButton.Text = "OK";
            OkButton.UseVisualStyleBackColor = true;
            AcceptButton = OkButton;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(400, 110);
            Controls.Add(OkButton);
            Controls.Add(MessageLabel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "KeyActivatedMessageForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "TelreRo Signer";
            ResumeLayout(false);
        }
    }
}
