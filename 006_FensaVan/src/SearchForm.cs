/*
 * A Windows Forms window that finds network cards on the LAN, lists them, and opens setup, modify
 * and test dialogs for the selected card. Clicking Search starts a worker thread that runs the
 * scan on the object returned by CRemoteNICSetup.GetInstance. The worker hands progress and the
 * final results back to the UI thread with BeginInvoke: UpdateStatusBar moves the progress bar and
 * UpdateFields rebuilds the list. Rows are matched to cards purely by index, so the list has to be
 * rebuilt whenever the card collection changes. Button enabling follows the selected row's card
 * status and is recomputed on every selection change.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace FensaVan
{
    public class SearchForm : Form
    {
        /// <summary>
        /// m_boldFont is created lazily by PopulateList and is shared by every bold row, so it is
        /// released here, once, rather than per item.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && m_boldFont != null)
            {
                m_boldFont.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchForm));
            this.searchButton = new System.Windows.Forms.Button();
            this.labelStatus = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.timeout = new System.Windows.Forms.NumericUpDown();
            this.closeButton = new System.Windows.Forms.Button();
            this.maskedTextIP = new System.Windows.Forms.MaskedTextBox();
            this.modifyButton = new System.Windows.Forms.Button();
            this.editButton = new System.Windows.Forms.Button();
            this.netInfo = new System.Windows.Forms.TextBox();
            this.myip1 = new MyIPControl.myip();
            this.nicList = new InheritedListView.MyListView();
            this.label3 = new System.Windows.Forms.Label();
            this.testButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.timeout)).BeginInit();
            this.SuspendLayout();
            // 
            // searchButton
            // 
            this.searchButton.Location = new System.Drawing.Point(27, 28);
            this.searchButton.Margin = new System.Windows.Forms.Padding(4);
            this.searchButton.Name = "searchButton";
            this.searchButton.Size = new System.Drawing.Size(100, 28);
            this.searchButton.TabIndex = 0;
            this.searchButton.Text = "Search";
            this.searchButton.UseVisualStyleBackColor = true;
            this.searchButton.Click += new System.EventHandler(this.OnSearch_Click);
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Location = new System.Drawing.Point(537, 34);
            this.labelStatus.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(37, 13);
            this.labelStatus.TabIndex = 2;
            this.labelStatus.Text = "Status";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(27, 457);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(4);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(219, 28);
            this.progressBar1.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(903, 39);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(82, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Search Timeout";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(1130, 39);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(24, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "sec";
            // 
            // timeout
            // 
            this.timeout.Location = new System.Drawing.Point(1009, 35);
            this.timeout.Margin = new System.Windows.Forms.Padding(4);
            this.timeout.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.timeout.Name = "timeout";
            this.timeout.Size = new System.Drawing.Size(99, 20);
            this.timeout.TabIndex = 8;
            this.timeout.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // closeButton
            // 
            this.closeButton.Location = new System.Drawing.Point(331, 457);
            this.closeButton.Margin = new System.Windows.Forms.Padding(4);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(100, 28);
            this.closeButton.TabIndex = 4;
            this.closeButton.Text = "Exit";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.OnClose);
            // 
            // maskedTextIP
            // 
            this.maskedTextIP.BackColor = System.Drawing.SystemColors.Info;
            this.maskedTextIP.Location = new System.Drawing.Point(596, 208);
            this.maskedTextIP.Margin = new System.Windows.Forms.Padding(4);
            this.maskedTextIP.Mask = "#99.#99.#99.#99";
            this.maskedTextIP.Name = "maskedTextIP";
            this.maskedTextIP.Size = new System.Drawing.Size(132, 20);
            this.maskedTextIP.TabIndex = 12;
            this.maskedTextIP.Visible = false;
            // 
            // modifyButton
            // 
            this.modifyButton.Location = new System.Drawing.Point(265, 28);
            this.modifyButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.modifyButton.Name = "modifyButton";
            this.modifyButton.Size = new System.Drawing.Size(100, 28);
            this.modifyButton.TabIndex = 2;
            this.modifyButton.Text = "Modify";
            this.modifyButton.UseVisualStyleBackColor = true;
            this.modifyButton.Click += new System.EventHandler(this.modifyButton_Click);
            // 
            // editButton
            // 
            this.editButton.Location = new System.Drawing.Point(145, 28);
            this.editButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.editButton.Name = "editButton";
            this.editButton.Size = new System.Drawing.Size(100, 28);
            this.editButton.TabIndex = 1;
            this.editButton.Text = "Setup";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += new System.EventHandler(this.editButton_Click);
            // 
            // netInfo
            // 
            this.netInfo.BackColor = System.Drawing.SystemColors.Info;
            this.netInfo.Location = new System.Drawing.Point(858, 441);
            this.netInfo.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.netInfo.Multiline = true;
            this.netInfo.Name = "netInfo";
            this.netInfo.ReadOnly = true;
            this.netInfo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.netInfo.Size = new System.Drawing.Size(296, 66);
            this.netInfo.TabIndex = 17;
            // 
            // myip1
            // 
            this.myip1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.myip1.Location = new System.Drawing.Point(377, 156);
            this.myip1.Margin = new System.Windows.Forms.Padding(4);
            this.myip1.Name = "myip1";
            this.myip1.Size = new System.Drawing.Size(132, 20);
            this.myip1.TabIndex = 14;
            this.myip1.Text = "0.0.0.0";
            this.myip1.Visible = false;
            // 
            // nicList
            // 
            this.nicList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.nicList.GridLines = true;
            this.nicList.HideSelection = false;
            this.nicList.Location = new System.Drawing.Point(27, 94);
            this.nicList.Margin = new System.Windows.Forms.Padding(4);
            this.nicList.Name = "nicList";
            this.nicList.RightToLeftLayout = true;
            this.nicList.Size = new System.Drawing.Size(1127, 341);
            this.nicList.TabIndex = 9;
            this.nicList.UseCompatibleStateImageBehavior = false;
            this.nicList.View = System.Windows.Forms.View.Details;
            this.nicList.ItemActivate += new System.EventHandler(this.nicList_ItemActivate);
            this.nicList.SelectedIndexChanged += new System.EventHandler(this.nicList_SelectedIndexChanged);
            this.nicList.Leave += new System.EventHandler(this.nicList_Leave);
            this.nicList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.nicList_MouseDown);
            this.nicList.MouseLeave += new System.EventHandler(this.nicList_MouseLeave);
            this.nicList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MyListView_MouseUp);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(724, 465);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 13);
            this.label3.TabIndex = 18;
            this.label3.Text = "Local computer info";
            // 
            // testButton
            // 
            this.testButton.Location = new System.Drawing.Point(389, 28);
            this.testButton.Margin = new System.Windows.Forms.Padding(4);
            this.testButton.Name = "testButton";
            this.testButton.Size = new System.Drawing.Size(100, 28);
            this.testButton.TabIndex = 3;
            this.testButton.Text = "Test";
            this.testButton.UseVisualStyleBackColor = true;
            this.testButton.Click += new System.EventHandler(this.TestButton_Click);
            // 
            // SearchForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(1187, 533);
            this.Controls.Add(this.testButton);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.netInfo);
            this.Controls.Add(this.editButton);
            this.Controls.Add(this.modifyButton);
            this.Controls.Add(this.myip1);
            this.Controls.Add(this.maskedTextIP);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.nicList);
            this.Controls.Add(this.timeout);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.searchButton);
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "SearchForm";
            this.RightToLeftLayout = true;
            this.Text = "REASetup";
            this.Load += new System.EventHandler(this.SearchForm_Load);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SearchForm_MouseMove);
            ((System.ComponentModel.ISupportInitialize)(this.timeout)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Public
        public SearchForm()
        {
            InitializeComponent();
        }
        #endregion

        #region Private
        #region Fields
        /// <summary>
        /// Client coordinates of the last mouse press on the list, recorded by nicList_MouseDown
        /// together with lvItem.
        /// </summary>
        private int X;
        private int Y;
        private IContainer components;
        private Button searchButton;
        private Label labelStatus;
        private ProgressBar progressBar1;
        private Label label1;
        private Label label2;
        private NumericUpDown timeout;
        private InheritedListView.MyListView nicList;
        private Button closeButton;
        private MaskedTextBox maskedTextIP;
        private MyIPControl.myip myip1;
        private Button modifyButton;
        private Button editButton;
        private TextBox netInfo;
        private Label label3;
        private Button testButton;
        /// <summary>
        /// Source of the card data. Row j of nicList shows getCard(j), and every button handler
        /// relies on that index match.
        /// </summary>
        private CRemoteNICSetup m_setup;
        private ListViewItem lvItem;
        // The one bold font of the cards ready for setup, disposed with the form.
        private Font m_boldFont;
        #endregion
        #region Events
        private void SearchForm_Load(object sender, EventArgs e)
        {
            // The column widths add up to 14 units of w, so the columns fill the list. Example:
            // width 1127 gives w = 80, five columns of 120, two of 160 and one of 200, 1120 pixels
            // in total; integer division drops the last 7.
            int w = nicList.Width / 14;

            nicList.FullRowSelect = true;

            nicList.Columns.Add("Name", 3 * w / 2, HorizontalAlignment.Center);     // Name
            nicList.Columns.Add("S/N", 3 * w / 2, HorizontalAlignment.Center);      // S/N
            nicList.Columns.Add("MAC", 2 * w, HorizontalAlignment.Center);          // MAC
            nicList.Columns.Add("IP", 3 * w / 2, HorizontalAlignment.Center);       // IP
            nicList.Columns.Add("Subnet", 3 * w / 2, HorizontalAlignment.Center);   // Subnet
            nicList.Columns.Add("Gateway", 3 * w / 2, HorizontalAlignment.Center);  // Gateway
            nicList.Columns.Add("Status", 5 * w / 2, HorizontalAlignment.Center);   // Status
            nicList.Columns.Add("Firmware #", 2 * w, HorizontalAlignment.Center);   // Firmware

            // No card is selected yet, so the card buttons stay off until a search result is
            // selected.
            editButton.Enabled = false;
            modifyButton.Enabled = false;
            testButton.Enabled = false;

            if (m_setup == null)
            {
                m_setup = CRemoteNICSetup.GetInstance();
            }

            netInfo.Text = m_setup.getStringNetInfo();   

            labelStatus.Text = "Ready";
            // This replaces the designer's initial 5. The progress bar's maximum is tied to the
            // timeout, and UpdateStatusBar clamps reported progress to it.
            timeout.Value = 3;

            progressBar1.Visible = false;
            progressBar1.Minimum = 0;
            progressBar1.Maximum = (int)timeout.Value;

            // The balloon tooltips are kept in fields so they live as long as the form.
            m_toolTipSearch = new ToolTip();
            m_toolTipSearch.ShowAlways = true;
            m_toolTipSearch.IsBalloon = true;
            m_toolTipSearch.SetToolTip(searchButton, "Search information from REAs on LAN");

            m_toolTipSetup = new ToolTip();
            m_toolTipSetup.ShowAlways = true;
            m_toolTipSetup.IsBalloon = true;
            m_toolTipSetup.SetToolTip(editButton, "Setup IP parameters and reset Login parameters");

            m_toolTipModify = new ToolTip();
            m_toolTipModify.ShowAlways = true;
            m_toolTipModify.IsBalloon = true;
            m_toolTipModify.SetToolTip(modifyButton, "Modify Device Name and Login parameters");

            m_toolTipTest = new ToolTip();
            m_toolTipTest.ShowAlways = true;
            m_toolTipTest.IsBalloon = true;
            m_toolTipTest.SetToolTip(testButton, "Test IP configuration and RGA connection");
        }

        private void OnSearch_Click(object sender, EventArgs e)
        {
            // Search stays disabled until UpdateFields runs on the UI thread, so a second scan
            // cannot start while one is running.
            searchButton.Enabled = false;
            modifyButton.Enabled = false;
            // The timeout may have been edited since Load, so both the bar range and the scan
            // timeout are re-read here.
            progressBar1.Maximum = (int)timeout.Value;

            if (m_setup == null)
            {
                m_setup = CRemoteNICSetup.GetInstance();
            }

            m_setup.setTimeout((int)timeout.Value);

            labelStatus.Text = "Wait... Scanning";
            // This handler runs on the UI thread, so Update forces the new text to paint before
            // the worker takes over.
            labelStatus.Update();
            progressBar1.Visible = true;

            StartWorkThread();
        }

        private void StartWorkThread()
        {
            Thread thread = new Thread(WorkFunc);
            // The form itself is the thread argument; WorkFunc casts it back and calls Go on the
            // new thread.
            thread.Start(this);
        }

        /// <summary>
        /// Static entry point for the scan thread. Any argument that is not a SearchForm is
        /// ignored, and no scan runs.
        /// </summary>
        private static void WorkFunc(object data)
        {
            SearchForm p = null;

            if (data is SearchForm)
            {
                p = (SearchForm)data;
                p.Go();
            }
        }

        public void Go()
        {
            // Runs on the worker thread, in this order: Activate, Broadcast, then Listen. Listen
            // receives UpdateStatus, which only queues UI work through BeginInvoke.
            m_setup.Activate();

            m_setup.Broadcast();
            m_setup.Listen(UpdateStatus);

            // -1 is passed as the sender argument, which UpdateFields ignores.
            object[] parms = { -1, EventArgs.Empty };

            // BeginInvoke throws if the window handle does not exist, so the results are dropped
            // if the form has no handle when the scan ends, or loses it while they are queued.
            if (this.IsHandleCreated)
            {
                try
                {
                    BeginInvoke(new EventHandler(UpdateFields), parms);
                }
                catch (InvalidOperationException)
                {
                }
            }

            // Queued after UpdateFields, so the list is rebuilt before the -1 reaches
            // UpdateStatusBar and hides the bar.
            UpdateStatus(-1);
        }

        /// <summary>
        /// May be called from any thread. The progress value is boxed into the sender slot and
        /// applied later on the UI thread by UpdateStatusBar; nothing is queued while the form has
        /// no handle.
        /// </summary>
        public void UpdateStatus(int nProgress)
        {
            object[] parms = { nProgress, EventArgs.Empty };
            if (this.IsHandleCreated)
            {
                try
                {
                    BeginInvoke(new EventHandler(UpdateStatusBar), parms);
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        public void UpdateStatusBar(object o, EventArgs e)
        {
            // o carries the boxed int from UpdateStatus. Example: with Maximum 3, a report of 5 is
            // clamped to 3, and -1 hides the bar while leaving Value unchanged.
            int nProgress = (int)o;

            if (nProgress > progressBar1.Maximum)
            {
                nProgress = progressBar1.Maximum;
            }

            if (nProgress < 0)
            {
                progressBar1.Visible = false;
                progressBar1.Update();
                return;
            }

            progressBar1.Value = nProgress;
            progressBar1.Update();
        }

        /// <summary>
        /// Runs on the UI thread once the scan finishes. It rebuilds the list, allows a new search
        /// and refreshes the buttons for whatever PopulateList selected.
        /// </summary>
        public void UpdateFields(object o, EventArgs e)
        {
            PopulateList();

            searchButton.Enabled = true;

            labelStatus.Text = "Ready";

            UpdateButtonsStatus();
        }

        /// <summary>
        /// Clears and rebuilds every row from m_setup, in card order, so row index j stays equal to
        /// card index j.
        /// </summary>
        private void PopulateList()
        {
            if (m_setup == null)
            {
                return;
            }
            // One array is filled in place for each card and handed to a new ListViewItem.
            string[] str = new string[8];
            nicList.Items.Clear();

            int indexToSelect = -1;
            bool bFirstReady = false;
            
            for (int j = 0; j < m_setup.getCardCount(); j++)
            {
                CRemoteNIC card = m_setup.getCard(j);

                str[0] = card.getDeviceName();
                str[1] = card.getSN().ToString();
                str[2] = card.getStringMAC();
                str[3] = card.getStringIP();
                str[4] = card.getStringSubnetMask();
                str[5] = card.getStringGateway();
                // The raw status drives colour and selection, while the Status column shows the
                // text from getStatusString. Example: statuses 0, 2, 2 make rows 1 and 2 green and
                // bold, and only row 1 is selected.
                UInt16 status = card.getStatus();
                str[6] = m_setup.getStatusString( card );
                str[7] = card.getStringFirmwareVersion();

                ListViewItem lvi = new ListViewItem(str);
                // Only the first card ready for setup is selected. Selecting it raises
                // SelectedIndexChanged, which updates the buttons.
                if (status == CRemoteNICSetup.DEVICE_STATUS_CONFIG_ENABLED)
                {	
                    lvi.BackColor = Color.FromArgb(220, 238, 220);
                    if (m_boldFont == null)
                        m_boldFont = new Font(nicList.Font, FontStyle.Bold);
                    lvi.Font = m_boldFont;
                    
                    if (!bFirstReady)
                    {
                        bFirstReady = true;
                        indexToSelect = j;
                    }
                }
                
                nicList.Items.Add(lvi);
            }

            // When no card is ready for setup, nothing is selected, and UpdateFields leaves all three
            // buttons disabled.
            if (indexToSelect >= 0)
            {
                nicList.Items[indexToSelect].Selected = true;
            }
        }

        private void OnClose(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Removes the selected row's card by its index, then rebuilds the list so rows and card
        /// indices line up again.
        /// </summary>
        private void OnClickRemove(object sender, EventArgs e)
        {
            int i = 0;

            if (nicList.SelectedItems.Count < 1)
            {
                System.Windows.Forms.MessageBox.Show("Select an item from the list");
                return;
            }

            i = nicList.SelectedIndices[0];

            if (m_setup != null)
            {
                m_setup.RemoveCard(i);

                PopulateList();
            }

            UpdateButtonsStatus();
        }

        private void MyListView_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
 
        }

        private void maskedTextIP_MouseDoubleClick(object sender, EventArgs e)
        {
            
        }

        private void nicList_MouseDown(object sender, MouseEventArgs e)
        {
            // GetItemAt returns null when the press lands outside any item.
            lvItem = nicList.GetItemAt(e.X, e.Y);
            X = e.X;
            Y = e.Y;
        }

        private void ipAddressControl1_DoubleClick(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Opens ModifyDlg on the card at the selected row's index. Unlike editButton_Click, the
        /// list is not rebuilt when the dialog closes.
        /// </summary>
        private void modifyButton_Click(object sender, EventArgs e)
        {
            if (nicList.SelectedItems.Count == 0)
            {
                MessageBox.Show("select an item to edit");
                return;
            }

            int i = nicList.SelectedIndices[0];
            CRemoteNIC card = m_setup.getCard(i);

            ModifyDlg dlg = new ModifyDlg();
            dlg.card = card;

            dlg.ShowDialog();
            return;
        }

        /// <summary>
        /// Opens GeneralEditInfo for the selected card. Only an OK result rebuilds the list, which
        /// also reselects the first card ready for setup.
        /// </summary>
        private void editButton_Click(object sender, EventArgs e)
        {
            if (nicList.SelectedItems.Count == 0)
            {
                MessageBox.Show("select an item to edit");
                return;
            }
            
            GeneralEditInfo dlg = new GeneralEditInfo();
            
            int i = nicList.SelectedIndices[0];
            CRemoteNIC card = m_setup.getCard(i);

            dlg.card = card;

            if (DialogResult.OK == dlg.ShowDialog())
            {
                PopulateList();
            }
        }

        private void nicList_ItemActivate(object sender, EventArgs e)
        {
        }

        private void nicList_Leave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Both user clicks and PopulateList's programmatic selection end up here.
        /// </summary>
        private void nicList_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtonsStatus();
        }

        /// <summary>
        /// Setup is enabled only for a card ready for setup (status 2). Modify and Test are enabled
        /// only for an available one (status 0). With no selection, all three are disabled.
        /// </summary>
        private void UpdateButtonsStatus()
        {
            int indexToCheck = -1;

            int cnt = nicList.SelectedItems.Count;

            if (cnt == 0)
            {
                editButton.Enabled = false;
                modifyButton.Enabled = false;
                testButton.Enabled = false;
                return;
            }

            // Only the first selected row is checked. A null card disables Setup, Modify and Test
            // alike.
            indexToCheck = nicList.SelectedIndices[0];

            if (indexToCheck >= 0)
            {
                CRemoteNIC card = m_setup.getCard(indexToCheck);
                
                if (card != null && (card.getStatus() == CRemoteNICSetup.DEVICE_STATUS_CONFIG_ENABLED))
                {
                    editButton.Enabled = true;
                }
                else
                {
                    editButton.Enabled = false;
                }
                
                 if (card == null || (card.getStatus() != CRemoteNICSetup.DEVICE_STATUS_AVAILABLE))
                {
                    modifyButton.Enabled = false;
                    testButton.Enabled = false;
                }
                else
                {
                    modifyButton.Enabled = true;
                    testButton.Enabled = true;
                }                
            }
        }

        /// <summary>
        /// Credentials are asked for before the card is looked up, so cancelling leaves the card
        /// unchanged.
        /// </summary>
        private void TestButton_Click(object sender, EventArgs e)
        {
            if (nicList.SelectedItems.Count == 0)
            {
                MessageBox.Show("select an item to test");
                return;
            }

            AskUserPass dlg = new AskUserPass();
            if (DialogResult.OK != dlg.ShowDialog())
            {
                return;
            }

            // Console here is a form type from this program's namespace, not System.Console,
            // because the enclosing namespace is searched before the using directives.
            Console dlg2 = new Console();
            dlg2.User = dlg.getUser();
            dlg2.Pass = dlg.getPass();
            
            int i = nicList.SelectedIndices[0];
            CRemoteNIC card = m_setup.getCard(i);
            
            // The same credentials are stored both on the card and on the console dialog.
            card.User = dlg.getUser();
            card.Pass = dlg.getPass();

            dlg2.card = card;

            dlg2.ShowDialog();
            return;
        }

        private void nicList_MouseLeave(object sender, EventArgs e)
        {
        }

        private void SearchForm_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Created and attached to their buttons in SearchForm_Load.
        /// </summary>
        private ToolTip m_toolTipSearch;
        private ToolTip m_toolTipSetup;
        private ToolTip m_toolTipModify;
        private ToolTip m_toolTipTest;

        private bool m_bTipSearchShown;
        private bool m_bTipSetupShown;
        private bool m_bTipModifyShown;
        private bool m_bTipTestShown;
        #endregion
        #endregion
    }
}
