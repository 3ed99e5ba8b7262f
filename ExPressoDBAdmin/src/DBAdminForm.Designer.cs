namespace ExPressoDBAdmin
{
    partial class DBAdminForm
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
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.m_statuslbl = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_btnCheckDBConnectivity = new System.Windows.Forms.Button();
            this.m_btnRestartSQLService = new System.Windows.Forms.Button();
            this.m_lblConnStatus = new System.Windows.Forms.Label();
            this.m_lblIntegrity = new System.Windows.Forms.Label();
            this.m_btnCheckIntegrity = new System.Windows.Forms.Button();
            this.m_tbDBError = new System.Windows.Forms.TextBox();
            this.m_btnRepairDB = new System.Windows.Forms.Button();
            this.m_btnDeleteDB = new System.Windows.Forms.Button();
            this.m_btnDetachDB = new System.Windows.Forms.Button();
            this.m_btnDeleteDemoDB = new System.Windows.Forms.Button();
            this.m_btnDetachDemoDB = new System.Windows.Forms.Button();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_statuslbl});
            this.statusStrip1.Location = new System.Drawing.Point(0, 598);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(578, 22);
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // m_statuslbl
            // 
            this.m_statuslbl.Name = "m_statuslbl";
            this.m_statuslbl.Size = new System.Drawing.Size(18, 17);
            this.m_statuslbl.Text = " - ";
            // 
            // m_btnCheckDBConnectivity
            // 
            this.m_btnCheckDBConnectivity.Enabled = false;
            this.m_btnCheckDBConnectivity.Location = new System.Drawing.Point(41, 25);
            this.m_btnCheckDBConnectivity.Name = "m_btnCheckDBConnectivity";
            this.m_btnCheckDBConnectivity.Size = new System.Drawing.Size(235, 72);
            this.m_btnCheckDBConnectivity.TabIndex = 1;
            this.m_btnCheckDBConnectivity.Text = "Check Database Connectivity";
            this.m_btnCheckDBConnectivity.UseVisualStyleBackColor = true;
            this.m_btnCheckDBConnectivity.Click += new System.EventHandler(this.m_btnCheckDBConnectivity_Click);
            // 
            // m_btnRestartSQLService
            // 
            this.m_btnRestartSQLService.Location = new System.Drawing.Point(41, 558);
            this.m_btnRestartSQLService.Name = "m_btnRestartSQLService";
            this.m_btnRestartSQLService.Size = new System.Drawing.Size(159, 33);
            this.m_btnRestartSQLService.TabIndex = 2;
            this.m_btnRestartSQLService.Text = "Try to restart SQL Service";
            this.m_btnRestartSQLService.UseVisualStyleBackColor = true;
            this.m_btnRestartSQLService.Visible = false;
            this.m_btnRestartSQLService.Click += new System.EventHandler(this.m_btnRestartSQLService_Click);
            // 
            // m_lblConnStatus
            // 
            this.m_lblConnStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_lblConnStatus.Location = new System.Drawing.Point(286, 25);
            this.m_lblConnStatus.Name = "m_lblConnStatus";
            this.m_lblConnStatus.Padding = new System.Windows.Forms.Padding(20);
            this.m_lblConnStatus.Size = new System.Drawing.Size(235, 72);
            this.m_lblConnStatus.TabIndex = 3;
            this.m_lblConnStatus.Text = "Unknown";
            this.m_lblConnStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_lblIntegrity
            // 
            this.m_lblIntegrity.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_lblIntegrity.Location = new System.Drawing.Point(286, 117);
            this.m_lblIntegrity.Name = "m_lblIntegrity";
            this.m_lblIntegrity.Padding = new System.Windows.Forms.Padding(20);
            this.m_lblIntegrity.Size = new System.Drawing.Size(235, 72);
            this.m_lblIntegrity.TabIndex = 5;
            this.m_lblIntegrity.Text = "Unknown";
            this.m_lblIntegrity.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_btnCheckIntegrity
            // 
            this.m_btnCheckIntegrity.Enabled = false;
            this.m_btnCheckIntegrity.Location = new System.Drawing.Point(41, 117);
            this.m_btnCheckIntegrity.Name = "m_btnCheckIntegrity";
            this.m_btnCheckIntegrity.Size = new System.Drawing.Size(235, 72);
            this.m_btnCheckIntegrity.TabIndex = 4;
            this.m_btnCheckIntegrity.Text = "Check Database Integrity (ExPressoDB only)";
            this.m_btnCheckIntegrity.UseVisualStyleBackColor = true;
            this.m_btnCheckIntegrity.Click += new System.EventHandler(this.m_btnCheckIntegrity_Click);
            // 
            // m_tbDBError
            // 
            this.m_tbDBError.Location = new System.Drawing.Point(41, 375);
            this.m_tbDBError.Multiline = true;
            this.m_tbDBError.Name = "m_tbDBError";
            this.m_tbDBError.ReadOnly = true;
            this.m_tbDBError.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.m_tbDBError.Size = new System.Drawing.Size(480, 165);
            this.m_tbDBError.TabIndex = 6;
            this.m_tbDBError.Visible = false;
            // 
            // m_btnRepairDB
            // 
            this.m_btnRepairDB.Location = new System.Drawing.Point(285, 324);
            this.m_btnRepairDB.Name = "m_btnRepairDB";
            this.m_btnRepairDB.Size = new System.Drawing.Size(235, 45);
            this.m_btnRepairDB.TabIndex = 7;
            this.m_btnRepairDB.Text = "Try DB repair";
            this.m_btnRepairDB.UseVisualStyleBackColor = true;
            this.m_btnRepairDB.Visible = false;
            this.m_btnRepairDB.Click += new System.EventHandler(this.m_btnRepairDB_Click);
            // 
            // m_btnDeleteDB
            // 
            this.m_btnDeleteDB.Location = new System.Drawing.Point(41, 211);
            this.m_btnDeleteDB.Name = "m_btnDeleteDB";
            this.m_btnDeleteDB.Size = new System.Drawing.Size(235, 45);
            this.m_btnDeleteDB.TabIndex = 8;
            this.m_btnDeleteDB.Text = "Delete ExPresso Database";
            this.m_btnDeleteDB.UseVisualStyleBackColor = true;
            this.m_btnDeleteDB.Visible = false;
            this.m_btnDeleteDB.Click += new System.EventHandler(this.m_btnDeleteDB_Click);
            // 
            // m_btnDetachDB
            // 
            this.m_btnDetachDB.Location = new System.Drawing.Point(287, 211);
            this.m_btnDetachDB.Name = "m_btnDetachDB";
            this.m_btnDetachDB.Size = new System.Drawing.Size(234, 45);
            this.m_btnDetachDB.TabIndex = 9;
            this.m_btnDetachDB.Text = "Try to detach ExPresso Database";
            this.m_btnDetachDB.UseVisualStyleBackColor = true;
            this.m_btnDetachDB.Visible = false;
            this.m_btnDetachDB.Click += new System.EventHandler(this.m_btnDetachDB_Click);
            // 
            // m_btnDeleteDemoDB
            // 
            this.m_btnDeleteDemoDB.Location = new System.Drawing.Point(42, 261);
            this.m_btnDeleteDemoDB.Name = "m_btnDeleteDemoDB";
            this.m_btnDeleteDemoDB.Size = new System.Drawing.Size(235, 45);
            this.m_btnDeleteDemoDB.TabIndex = 10;
            this.m_btnDeleteDemoDB.Text = "Delete ExPresso Demo Database";
            this.m_btnDeleteDemoDB.UseVisualStyleBackColor = true;
            this.m_btnDeleteDemoDB.Visible = false;
            this.m_btnDeleteDemoDB.Click += new System.EventHandler(this.m_btnDeleteDemoDB_Click);
            // 
            // m_btnDetachDemoDB
            // 
            this.m_btnDetachDemoDB.Location = new System.Drawing.Point(286, 262);
            this.m_btnDetachDemoDB.Name = "m_btnDetachDemoDB";
            this.m_btnDetachDemoDB.Size = new System.Drawing.Size(234, 45);
            this.m_btnDetachDemoDB.TabIndex = 11;
            this.m_btnDetachDemoDB.Text = "Try to detach ExPresso Demo Database";
            this.m_btnDetachDemoDB.UseVisualStyleBackColor = true;
            this.m_btnDetachDemoDB.Visible = false;
            this.m_btnDetachDemoDB.Click += new System.EventHandler(this.m_btnDetachDemoDB_Click);
            // 
            // DBAdminForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(578, 620);
            this.Controls.Add(this.m_btnDetachDemoDB);
            this.Controls.Add(this.m_btnDeleteDemoDB);
            this.Controls.Add(this.m_btnDetachDB);
            this.Controls.Add(this.m_btnDeleteDB);
            this.Controls.Add(this.m_btnRepairDB);
            this.Controls.Add(this.m_tbDBError);
            this.Controls.Add(this.m_lblIntegrity);
            this.Controls.Add(this.m_btnCheckIntegrity);
            this.Controls.Add(this.m_lblConnStatus);
            this.Controls.Add(this.m_btnRestartSQLService);
            this.Controls.Add(this.m_btnCheckDBConnectivity);
            this.Controls.Add(this.statusStrip1);
            this.Name = "DBAdminForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ExPresso Database Administration";
            this.Load += new System.EventHandler(this.DBAdminForm_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel m_statuslbl;
        private System.Windows.Forms.Button m_btnCheckDBConnectivity;
        private System.Windows.Forms.Button m_btnRestartSQLService;
        private System.Windows.Forms.Label m_lblConnStatus;
        private System.Windows.Forms.Label m_lblIntegrity;
        private System.Windows.Forms.Button m_btnCheckIntegrity;
        private System.Windows.Forms.TextBox m_tbDBError;
        private System.Windows.Forms.Button m_btnRepairDB;
        private System.Windows.Forms.Button m_btnDeleteDB;
        private System.Windows.Forms.Button m_btnDetachDB;
        private System.Windows.Forms.Button m_btnDeleteDemoDB;
        private System.Windows.Forms.Button m_btnDetachDemoDB;
    }
}
