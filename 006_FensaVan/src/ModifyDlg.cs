/*
 * Renames a device and gives it a new login. On OK the name goes to the card, the user into option
 * bytes 4 to 19 and the password into 20 to 35. The packet is marked SICP_SEQ_SET and broadcast
 * through SetupInfo.SendAndTell with false as BroadcastCard's second argument, and the dialog
 * closes with OK.
 */
using System;
using System.Windows.Forms;

namespace FensaVan
{
    /// <summary>
    /// Modify Device Name and Login parameters of an available device.
    /// </summary>
    public class ModifyDlg : Form
    {
        public CRemoteNIC card;

        // The login follows the four option bytes that ask for a login reset: the user name,
        // then the password, each in 16 bytes.
        private const int USER_OPTION = 4;
        private const int PASS_OPTION = 20;
        private const int FIELD_LENGTH = 16;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.nameText = new System.Windows.Forms.TextBox();
            this.userText = new System.Windows.Forms.TextBox();
            this.passText = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            SetupInfo.AddField(this, "Device name", this.nameText, 0);
            SetupInfo.AddField(this, "User", this.userText, 1);
            SetupInfo.AddField(this, "Password", this.passText, 2);
            this.nameText.MaxLength = FIELD_LENGTH;
            this.userText.MaxLength = FIELD_LENGTH;
            this.passText.MaxLength = FIELD_LENGTH;
            this.passText.PasswordChar = '*';
            this.okButton.Click += new System.EventHandler(this.OnOK);
            SetupInfo.AddButtons(this, this.okButton, this.cancelButton, 105);
            // 
            // ModifyDlg
            // 
            this.Name = "ModifyDlg";
            this.Text = "Modify Device Name and Login parameters";
            this.Load += new System.EventHandler(this.ModifyDlg_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public ModifyDlg()
        {
            InitializeComponent();
        }

        private TextBox nameText;
        private TextBox userText;
        private TextBox passText;
        private Button okButton;
        private Button cancelButton;

        private void ModifyDlg_Load(object sender, EventArgs e)
        {
            // The stored name is zero-padded, so trailing NULs are cut before it is shown.
            nameText.Text = card.getDeviceName().TrimEnd('\0');
        }

        private void OnOK(object sender, EventArgs e)
        {
            card.setDeviceName(nameText.Text);
            SetOption(userText.Text, USER_OPTION);
            SetOption(passText.Text, PASS_OPTION);
            card.setSQN(CRemoteNICSetup.SICP_SEQ_SET);
            SetupInfo.SendAndTell(setup => setup.BroadcastCard(card, false));
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Writes the text into the option bytes from first on, zero-padded to the field length.
        /// </summary>
        private void SetOption(string text, int first)
        {
            for (int i = 0; i < FIELD_LENGTH; i++)
            {
                // For "ab" at 4, bytes 4 and 5 get 'a' and 'b' and bytes 6 to 19 get 0. Each char
                // keeps only its low byte.
                card.setOptionByte(i < text.Length ? (byte)text[i] : (byte)0, first + i);
            }
        }
    }
}
