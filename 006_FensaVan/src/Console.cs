/*
 * Interactive console to a device's analyzer. When the form is first shown, it builds a
 * CTelnetConnector for the card's IP on port 818 with User and Pass, then connects, so card, User
 * and Pass must be set before the form is shown. Each Send runs one Query and appends the command
 * and its reply to the output. Closing the form disconnects.
 */
using System;
using System.Windows.Forms;
using InstrumentLib;

namespace FensaVan
{
    /// <summary>
    /// Test IP configuration and RGA connection: logs in to the device's analyzer and sends the
    /// commands the user types.
    /// </summary>
    public class Console : Form
    {
        public string User;
        public string Pass;
        public CRemoteNIC card;

        private const int TELNET_PORT = 818;

        private CTelnetConnector m_connector;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.statusLabel = new System.Windows.Forms.Label();
            this.commandText = new System.Windows.Forms.TextBox();
            this.sendButton = new System.Windows.Forms.Button();
            this.outputText = new System.Windows.Forms.TextBox();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(12, 12);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(456, 20);
            this.statusLabel.Text = "Connecting...";
            // 
            // commandText
            // 
            this.commandText.Location = new System.Drawing.Point(12, 40);
            this.commandText.Name = "commandText";
            this.commandText.Size = new System.Drawing.Size(370, 20);
            // 
            // sendButton
            // 
            this.sendButton.Location = new System.Drawing.Point(393, 36);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new System.Drawing.Size(75, 28);
            this.sendButton.Text = "Send";
            this.sendButton.Click += new System.EventHandler(this.OnSend);
            // 
            // outputText
            // 
            this.outputText.Location = new System.Drawing.Point(12, 72);
            this.outputText.Multiline = true;
            this.outputText.Name = "outputText";
            this.outputText.ReadOnly = true;
            this.outputText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.outputText.Size = new System.Drawing.Size(456, 200);
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(393, 282);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 28);
            this.closeButton.Text = "Close";
            // 
            // Console
            // 
            this.AcceptButton = this.sendButton;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(480, 322);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.commandText);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.outputText);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "Console";
            this.Text = "Test IP configuration and RGA connection";
            this.Shown += new System.EventHandler(this.Console_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Console_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public Console()
        {
            InitializeComponent();
        }

        private Label statusLabel;
        private TextBox commandText;
        private Button sendButton;
        private TextBox outputText;
        private Button closeButton;

        private void Console_Shown(object sender, EventArgs e)
        {
            // Repaints the label so it reads Connecting... while Connect runs on this thread.
            statusLabel.Update();
            m_connector = new CTelnetConnector();
            m_connector.deviceName = card.getStringIP();
            m_connector.PortNumber = TELNET_PORT;
            m_connector.Username = User;
            m_connector.Passwd = Pass;
            m_connector.Connect();
            // A refused login tells why; otherwise the connector's status is shown.
            statusLabel.Text = m_connector.bAccessDenied ? m_connector.GetErrorMessage() : m_connector.strStatus;
            // OnSend can only be clicked when the connector reported a connection.
            sendButton.Enabled = m_connector.bConnected;
        }

        private void OnSend(object sender, EventArgs e)
        {
            string reply;
            m_connector.Query(commandText.Text, out reply);
            outputText.AppendText("> " + commandText.Text + "\r\n" + reply + "\r\n");
            commandText.Clear();
        }

        private void Console_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Null if the form closes before Shown has run.
            if (m_connector != null)
            {
                m_connector.Disconnect();
            }
        }
    }
}
