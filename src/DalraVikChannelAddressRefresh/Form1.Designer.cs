namespace ChannelAddresses
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
			this.buttonExit = new System.Windows.Forms.Button();
			this.groupBoxChannels = new System.Windows.Forms.GroupBox();
			this.listViewChannels = new System.Windows.Forms.ListView();
			this.Team = new System.Windows.Forms.ColumnHeader();
			this.ChannelName = new System.Windows.Forms.ColumnHeader();
			this.ChannelEmail = new System.Windows.Forms.ColumnHeader();
			this.groupBoxContacts = new System.Windows.Forms.GroupBox();
			this.listViewContacts = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.buttonCreate = new System.Windows.Forms.Button();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabelEmpty = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabelVersion = new System.Windows.Forms.ToolStripStatusLabel();
			this.ToolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
			this.toolStripStatusLabel5 = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabelLink = new System.Windows.Forms.ToolStripStatusLabel();
			this.groupBoxAddressList = new System.Windows.Forms.GroupBox();
			this.buttonRename = new System.Windows.Forms.Button();
			this.listViewAddressList = new System.Windows.Forms.ListView();
			this.Identity = new System.Windows.Forms.ColumnHeader();
			this.DisplayName = new System.Windows.Forms.ColumnHeader();
			this.MembersN = new System.Windows.Forms.ColumnHeader();
			this.buttonRefresh = new System.Windows.Forms.Button();
			this.labelTenantID = new System.Windows.Forms.Label();
			this.labelCurrentUser = new System.Windows.Forms.Label();
			this.labelCompare = new System.Windows.Forms.Label();
			this.groupBoxChannels.SuspendLayout();
			this.groupBoxContacts.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.groupBoxAddressList.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonExit
			// 
			this.buttonExit.Location = new System.Drawing.Point(652, 470);
			this.buttonExit.Name = "buttonExit";
			this.buttonExit.Size = new System.Drawing.Size(87, 23);
			this.buttonExit.TabIndex = 118;
			this.buttonExit.Text = "Exit";
			this.buttonExit.UseVisualStyleBackColor = true;
			this.buttonExit.Click += new System.EventHandler(this.ButtonExit_Click);
			// 
			// groupBoxChannels
			// 
			this.groupBoxChannels.Controls.Add(this.listViewChannels);
			this.groupBoxChannels.Location = new System.Drawing.Point(6, 26);
			this.groupBoxChannels.Name = "groupBoxChannels";
			this.groupBoxChannels.Size = new System.Drawing.Size(750, 158);
			this.groupBoxChannels.TabIndex = 120;
			this.groupBoxChannels.TabStop = false;
			this.groupBoxChannels.Text = "Team Channels (only mail-enabled)";
			// 
			// listViewChannels
			// 
			this.listViewChannels.BackColor = System.Drawing.SystemColors.Control;
			this.listViewChannels.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listViewChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Team,
            this.ChannelName,
            this.ChannelEmail});
			this.listViewChannels.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewChannels.HideSelection = false;
			this.listViewChannels.Location = new System.Drawing.Point(6, 17);
			this.listViewChannels.MultiSelect = false;
			this.listViewChannels.Name = "listViewChannels";
			this.listViewChannels.Size = new System.Drawing.Size(740, 135);
			this.listViewChannels.TabIndex = 1;
			this.listViewChannels.UseCompatibleStateImageBehavior = false;
			this.listViewChannels.View = System.Windows.Forms.View.Details;
			// 
			// Team
			// 
			this.Team.Text = "Team Name";
			this.Team.Width = 244;
			// 
			// ChannelName
			// 
			this.ChannelName.Text = "Channel Name";
			this.ChannelName.Width = 171;
			// 
			// ChannelEmail
			// 
			this.ChannelEmail.Text = "Channel E-mail Address";
			this.ChannelEmail.Width = 299;
			// 
			// groupBoxContacts
			// 
			this.groupBoxContacts.Controls.Add(this.listViewContacts);
			this.groupBoxContacts.Location = new System.Drawing.Point(6, 281);
			this.groupBoxContacts.Name = "groupBoxContacts";
			this.groupBoxContacts.Size = new System.Drawing.Size(750, 178);
			this.groupBoxContacts.TabIndex = 121;
			this.groupBoxContacts.TabStop = false;
			this.groupBoxContacts.Text = "Contacts";
			this.groupBoxContacts.Enter += new System.EventHandler(this.groupBoxContacts_Enter);
			// 
			// listViewContacts
			// 
			this.listViewContacts.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.listViewContacts.BackColor = System.Drawing.SystemColors.Control;
			this.listViewContacts.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listViewContacts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
			this.listViewContacts.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewContacts.Location = new System.Drawing.Point(6, 17);
			this.listViewContacts.MultiSelect = false;
			this.listViewContacts.Name = "listViewContacts";
			this.listViewContacts.Size = new System.Drawing.Size(740, 155);
			this.listViewContacts.TabIndex = 2;
			this.listViewContacts.UseCompatibleStateImageBehavior = false;
			this.listViewContacts.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Display Name";
			this.columnHeader1.Width = 167;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Primary E-mail Address";
			this.columnHeader2.Width = 294;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Secondary E-mail Address";
			this.columnHeader3.Width = 256;
			// 
			// buttonCreate
			// 
			this.buttonCreate.Location = new System.Drawing.Point(193, 470);
			this.buttonCreate.Name = "buttonCreate";
			this.buttonCreate.Size = new System.Drawing.Size(130, 23);
			this.buttonCreate.TabIndex = 122;
			this.buttonCreate.Text = "(Re)Create  Contacts";
			this.buttonCreate.UseVisualStyleBackColor = true;
			this.buttonCreate.Click += new System.EventHandler(this.ButtonCreate_Click);
			// 
			// statusStrip1
			// 
			this.statusStrip1.AllowMerge = false;
			this.statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelEmpty,
            this.toolStripStatusLabelVersion,
            this.ToolStripProgressBar1,
            this.toolStripStatusLabel5,
            this.toolStripStatusLabelLink});
			this.statusStrip1.Location = new System.Drawing.Point(0, 505);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.statusStrip1.Size = new System.Drawing.Size(766, 26);
			this.statusStrip1.SizingGrip = false;
			this.statusStrip1.TabIndex = 125;
			this.statusStrip1.Text = "statusStrip2";
			// 
			// toolStripStatusLabelEmpty
			// 
			this.toolStripStatusLabelEmpty.ActiveLinkColor = System.Drawing.Color.Black;
			this.toolStripStatusLabelEmpty.AutoSize = false;
			this.toolStripStatusLabelEmpty.BackColor = System.Drawing.SystemColors.Control;
			this.toolStripStatusLabelEmpty.Name = "toolStripStatusLabelEmpty";
			this.toolStripStatusLabelEmpty.Size = new System.Drawing.Size(82, 21);
			// 
			// toolStripStatusLabelVersion
			// 
			this.toolStripStatusLabelVersion.AutoSize = false;
			this.toolStripStatusLabelVersion.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.toolStripStatusLabelVersion.Margin = new System.Windows.Forms.Padding(0);
			this.toolStripStatusLabelVersion.Name = "toolStripStatusLabelVersion";
			this.toolStripStatusLabelVersion.Size = new System.Drawing.Size(108, 26);
			this.toolStripStatusLabelVersion.Text = "Version:";
			// 
			// ToolStripProgressBar1
			// 
			this.ToolStripProgressBar1.AutoSize = false;
			this.ToolStripProgressBar1.Name = "ToolStripProgressBar1";
			this.ToolStripProgressBar1.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
			this.ToolStripProgressBar1.Size = new System.Drawing.Size(80, 20);
			// 
			// toolStripStatusLabel5
			// 
			this.toolStripStatusLabel5.Name = "toolStripStatusLabel5";
			this.toolStripStatusLabel5.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
			this.toolStripStatusLabel5.Size = new System.Drawing.Size(318, 21);
			this.toolStripStatusLabel5.Spring = true;
			this.toolStripStatusLabel5.Text = "     GarnoVo 2022";
			this.toolStripStatusLabel5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// toolStripStatusLabelLink
			// 
			this.toolStripStatusLabelLink.AutoSize = false;
			this.toolStripStatusLabelLink.IsLink = true;
			this.toolStripStatusLabelLink.Name = "toolStripStatusLabelLink";
			this.toolStripStatusLabelLink.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.toolStripStatusLabelLink.Size = new System.Drawing.Size(130, 21);
			this.toolStripStatusLabelLink.Tag = "http://www.garnovo.example";
			this.toolStripStatusLabelLink.Text = "www.garnovo.example";
			this.toolStripStatusLabelLink.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.toolStripStatusLabelLink.Click += new System.EventHandler(this.ToolStripStatusLabelLink_Click);
			// 
			// groupBoxAddressList
			// 
			this.groupBoxAddressList.Controls.Add(this.buttonRename);
			this.groupBoxAddressList.Controls.Add(this.listViewAddressList);
			this.groupBoxAddressList.Location = new System.Drawing.Point(6, 205);
			this.groupBoxAddressList.Name = "groupBoxAddressList";
			this.groupBoxAddressList.Size = new System.Drawing.Size(750, 70);
			this.groupBoxAddressList.TabIndex = 126;
			this.groupBoxAddressList.TabStop = false;
			this.groupBoxAddressList.Text = "Address List";
			this.groupBoxAddressList.Enter += new System.EventHandler(this.groupBoxAddressList_Enter);
			// 
			// buttonRename
			// 
			this.buttonRename.Location = new System.Drawing.Point(646, 41);
			this.buttonRename.Name = "buttonRename";
			this.buttonRename.Size = new System.Drawing.Size(87, 23);
			this.buttonRename.TabIndex = 126;
			this.buttonRename.Text = "Modify";
			this.buttonRename.UseVisualStyleBackColor = true;
			this.buttonRename.Click += new System.EventHandler(this.ButtonRename_Click);
			// 
			// listViewAddressList
			// 
			this.listViewAddressList.Alignment = System.Windows.Forms.ListViewAlignment.Left;
			this.listViewAddressList.BackColor = System.Drawing.SystemColors.Control;
			this.listViewAddressList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Identity,
            this.DisplayName,
            this.MembersN});
			this.listViewAddressList.FullRowSelect = true;
			this.listViewAddressList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewAddressList.HideSelection = false;
			this.listViewAddressList.Location = new System.Drawing.Point(6, 15);
			this.listViewAddressList.Name = "listViewAddressList";
			this.listViewAddressList.Size = new System.Drawing.Size(618, 49);
			this.listViewAddressList.TabIndex = 125;
			this.listViewAddressList.UseCompatibleStateImageBehavior = false;
			this.listViewAddressList.View = System.Windows.Forms.View.Details;
			// 
			// Identity
			// 
			this.Identity.Text = "Identity";
			this.Identity.Width = 223;
			// 
			// DisplayName
			// 
			this.DisplayName.Tag = "DisplayName";
			this.DisplayName.Text = "Display Name";
			this.DisplayName.Width = 295;
			// 
			// MembersN
			// 
			this.MembersN.Tag = "Members #";
			this.MembersN.Text = "Members #";
			this.MembersN.Width = 75;
			// 
			// buttonRefresh
			// 
			this.buttonRefresh.Location = new System.Drawing.Point(376, 470);
			this.buttonRefresh.Name = "buttonRefresh";
			this.buttonRefresh.Size = new System.Drawing.Size(130, 23);
			this.buttonRefresh.TabIndex = 127;
			this.buttonRefresh.Text = "Refresh All";
			this.buttonRefresh.UseVisualStyleBackColor = true;
			this.buttonRefresh.Click += new System.EventHandler(this.ButtonRefresh_Click);
			// 
			// labelTenantID
			// 
			this.labelTenantID.AutoSize = true;
			this.labelTenantID.Location = new System.Drawing.Point(12, 7);
			this.labelTenantID.Name = "labelTenantID";
			this.labelTenantID.Size = new System.Drawing.Size(61, 13);
			this.labelTenantID.TabIndex = 128;
			this.labelTenantID.Text = "Tenant ID: ";
			this.labelTenantID.Click += new System.EventHandler(this.LabelTenantID_Click);
			// 
			// labelCurrentUser
			// 
			this.labelCurrentUser.AutoSize = true;
			this.labelCurrentUser.Location = new System.Drawing.Point(406, 7);
			this.labelCurrentUser.Name = "labelCurrentUser";
			this.labelCurrentUser.Size = new System.Drawing.Size(70, 13);
			this.labelCurrentUser.TabIndex = 129;
			this.labelCurrentUser.Text = "Current user: ";
			this.labelCurrentUser.Click += new System.EventHandler(this.LabelCurrentUser_Click);
			// 
			// labelCompare
			// 
			this.labelCompare.BackColor = System.Drawing.Color.DarkGray;
			this.labelCompare.Location = new System.Drawing.Point(0, 187);
			this.labelCompare.Name = "labelCompare";
			this.labelCompare.Size = new System.Drawing.Size(766, 15);
			this.labelCompare.TabIndex = 130;
			this.labelCompare.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(766, 531);
			this.Controls.Add(this.labelCompare);
			this.Controls.Add(this.labelCurrentUser);
			this.Controls.Add(this.labelTenantID);
			this.Controls.Add(this.buttonRefresh);
			this.Controls.Add(this.groupBoxAddressList);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.buttonCreate);
			this.Controls.Add(this.groupBoxContacts);
			this.Controls.Add(this.groupBoxChannels);
			this.Controls.Add(this.buttonExit);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form1";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.groupBoxChannels.ResumeLayout(false);
			this.groupBoxContacts.ResumeLayout(false);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.groupBoxAddressList.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion
		private System.Windows.Forms.Button buttonExit;
		private System.Windows.Forms.GroupBox groupBoxChannels;
		private System.Windows.Forms.ListView listViewChannels;
		private System.Windows.Forms.ColumnHeader Team;
		private System.Windows.Forms.ColumnHeader ChannelName;
		private System.Windows.Forms.ColumnHeader ChannelEmail;
		private System.Windows.Forms.GroupBox groupBoxContacts;
		private System.Windows.Forms.ListView listViewContacts;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.Button buttonCreate;
		internal System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelEmpty;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelVersion;
		internal System.Windows.Forms.ToolStripProgressBar ToolStripProgressBar1;
		internal System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel5;
		internal System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelLink;
		private System.Windows.Forms.GroupBox groupBoxAddressList;
		private System.Windows.Forms.ListView listViewAddressList;
		private System.Windows.Forms.ColumnHeader Identity;
		private System.Windows.Forms.ColumnHeader DisplayName;
		private System.Windows.Forms.ColumnHeader MembersN;
		private System.Windows.Forms.Button buttonRefresh;
		private System.Windows.Forms.Button buttonRename;
		private System.Windows.Forms.Label labelTenantID;
		private System.Windows.Forms.Label labelCurrentUser;
		private System.Windows.Forms.Label labelCompare;
	}
}
