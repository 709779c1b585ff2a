/*
 * Edits a device's IP, mask, gateway and DNS. Load fills the fields from the card. OK checks all
 * four, writes them to the card, marks it SICP_SEQ_SET and broadcasts it with the Reset login
 * state, while Start DHCP sends StartDHCP alone. The static helpers lay out the rows and buttons
 * of this and the other dialogs, and SendAndTell runs one exchange with the device: activate,
 * send, listen for one reply, deactivate, report.
 */
using System;
using System.Windows.Forms;

namespace FensaVan
{
    /// <summary>
    /// Setup IP parameters and reset Login parameters of a device that is Ready for Setup.
    /// </summary>
    public class SetupInfo : Form
    {
        public CRemoteNIC card;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.ipText = new MyIPControl.myip();
            this.maskText = new MyIPControl.myip();
            this.gatewayText = new MyIPControl.myip();
            this.dnsText = new MyIPControl.myip();
            this.resetLogin = new System.Windows.Forms.CheckBox();
            this.dhcpButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            AddField(this, "IP", this.ipText, 0);
            AddField(this, "Subnet mask", this.maskText, 1);
            AddField(this, "Gateway", this.gatewayText, 2);
            AddField(this, "DNS", this.dnsText, 3);
            // 
            // resetLogin
            // 
            this.resetLogin.AutoSize = true;
            this.resetLogin.Location = new System.Drawing.Point(120, 130);
            this.resetLogin.Name = "resetLogin";
            this.resetLogin.Text = "Reset login";
            // 
            // dhcpButton
            // 
            this.dhcpButton.Location = new System.Drawing.Point(20, 165);
            this.dhcpButton.Name = "dhcpButton";
            this.dhcpButton.Size = new System.Drawing.Size(90, 28);
            this.dhcpButton.Text = "Start DHCP";
            this.dhcpButton.Click += new System.EventHandler(this.OnDHCP);
            this.okButton.Click += new System.EventHandler(this.OnOK);
            AddButtons(this, this.okButton, this.cancelButton, 165);
            // 
            // SetupInfo
            // 
            this.Controls.Add(this.resetLogin);
            this.Controls.Add(this.dhcpButton);
            this.Name = "SetupInfo";
            this.Text = "Setup IP parameters and reset Login parameters";
            this.Load += new System.EventHandler(this.SetupInfo_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public SetupInfo()
        {
            InitializeComponent();
        }

        private MyIPControl.myip ipText;
        private MyIPControl.myip maskText;
        private MyIPControl.myip gatewayText;
        private MyIPControl.myip dnsText;
        private CheckBox resetLogin;
        private Button dhcpButton;
        private Button okButton;
        private Button cancelButton;

        /// <summary>
        /// A labelled field on the given row of the dialog.
        /// </summary>
        internal static void AddField(Control form, string label, Control field, int row)
        {
            Label text = new Label();
            // Rows are 28 pixels apart and each label sits 3 pixels below its field, so row 2 puts
            // the field at y 71 and its label at y 74.
            text.Location = new System.Drawing.Point(20, 18 + 28 * row);
            text.Size = new System.Drawing.Size(95, 20);
            text.Text = label;
            field.Location = new System.Drawing.Point(120, 15 + 28 * row);
            field.Size = new System.Drawing.Size(160, 20);
            form.Controls.Add(text);
            form.Controls.Add(field);
        }

        /// <summary>
        /// OK and Cancel at the given height of a fixed dialog, which they accept and cancel.
        /// </summary>
        internal static void AddButtons(Form form, Button ok, Button cancel, int top)
        {
            ok.Location = new System.Drawing.Point(120, top);
            ok.Size = new System.Drawing.Size(75, 28);
            ok.Text = "OK";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new System.Drawing.Point(205, top);
            cancel.Size = new System.Drawing.Size(75, 28);
            cancel.Text = "Cancel";
            // Enter clicks OK and Escape clicks Cancel. Cancel's DialogResult closes the form,
            // while OK closes it only if the caller or a Click handler sets a result.
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            // Leaves 45 pixels below the buttons' top, so top 165 gives a client area 210 high.
            form.ClientSize = new System.Drawing.Size(300, top + 45);
            form.Controls.Add(ok);
            form.Controls.Add(cancel);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
        }

        private void SetupInfo_Load(object sender, EventArgs e)
        {
            ipText.Text = card.getStringIP();
            maskText.Text = card.getStringSubnetMask();
            gatewayText.Text = card.getStringGateway();
            dnsText.Text = card.getStringDNS();
        }

        /// <summary>
        /// The card's setters take only valid addresses, so every field is checked before any is
        /// written or sent.
        /// </summary>
        private void OnOK(object sender, EventArgs e)
        {
            foreach (MyIPControl.myip field in new MyIPControl.myip[] { ipText, maskText, gatewayText, dnsText })
            {
                System.Net.IPAddress address;
                // The part count must equal IPV4_LENGTH because TryParse alone also accepts short
                // forms such as "10.1".
                if (field.Text.Trim().Split('.').Length != CRemoteNICSetup.IPV4_LENGTH || !System.Net.IPAddress.TryParse(field.Text.Trim(), out address))
                {
                    MessageBox.Show("\"" + field.Text + "\" is not an IP address");
                    field.Focus();
                    // The dialog stays open and the card is left unchanged.
                    return;
                }
            }
            card.setStringIP(ipText.Text.Trim());
            card.setStringSubnetMask(maskText.Text.Trim());
            card.setStringGateway(gatewayText.Text.Trim());
            card.setStringDNS(dnsText.Text.Trim());
            card.setSQN(CRemoteNICSetup.SICP_SEQ_SET);
            bool bReset = resetLogin.Checked;
            SendAndTell(setup => setup.BroadcastCard(card, bReset));
            // The dialog closes even when the device did not answer, since SendAndTell only
            // reports.
            DialogResult = DialogResult.OK;
        }

        private void OnDHCP(object sender, EventArgs e)
        {
            // The fields are neither checked nor written, and the dialog stays open.
            SendAndTell(setup => setup.StartDHCP(card));
        }

        /// <summary>
        /// Sends a packet to the device, then tells the user the status of its answer.
        /// </summary>
        internal static void SendAndTell(Func<CRemoteNICSetup, bool> send)
        {
            CRemoteNICSetup setup = CRemoteNICSetup.GetInstance();
            CRemoteNIC answer = null;
            // If Activate fails, nothing is sent and answer stays null, so the message says the
            // device did not answer.
            if (setup.Activate())
            {
                if (send(setup))
                {
                    setup.ListenOneCard(ref answer);
                }
                // Runs whether or not the send worked, so each successful Activate is paired with
                // a Deactivate.
                setup.Deactivate();
            }
            MessageBox.Show(answer == null ? "The device did not answer" : setup.getStatusString(answer));
        }
    }

    /// <summary>
    /// The setup dialog for Windows 2000 and older; the same dialog serves both.
    /// </summary>
    public class EditInfo2000 : SetupInfo
    {
    }
}
