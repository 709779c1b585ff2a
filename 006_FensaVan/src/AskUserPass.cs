/*
 * Login prompt: user and password fields laid out by SetupInfo's helpers, the password masked. OK
 * closes it with DialogResult.OK, and the caller then reads getUser and getPass.
 */
using System.Windows.Forms;

namespace FensaVan
{
    /// <summary>
    /// Asks for the user and password of the device's login.
    /// </summary>
    public class AskUserPass : Form
    {
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.userText = new System.Windows.Forms.TextBox();
            this.passText = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            SetupInfo.AddField(this, "User", this.userText, 0);
            SetupInfo.AddField(this, "Password", this.passText, 1);
            this.passText.PasswordChar = '*';
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            SetupInfo.AddButtons(this, this.okButton, this.cancelButton, 77);
            // 
            // AskUserPass
            // 
            this.Name = "AskUserPass";
            this.Text = "Login";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public AskUserPass()
        {
            InitializeComponent();
        }

        private TextBox userText;
        private TextBox passText;
        private Button okButton;
        private Button cancelButton;

        public string getUser()
        {
            return userText.Text;
        }

        public string getPass()
        {
            return passText.Text;
        }
    }
}
