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
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(120, 77);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 28);
            this.okButton.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(205, 77);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 28);
            this.cancelButton.Text = "Cancel";
            // 
            // AskUserPass
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(300, 120);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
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
