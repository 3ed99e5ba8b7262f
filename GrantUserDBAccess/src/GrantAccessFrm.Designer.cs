using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace GrantUserDBAccess
{
	partial class GrantAccessFrm
	{
        #region Windows Form Designer generated code
        Button          m_btnGrant;
        Label           m_lblDomain;
        Label           m_lblUserName;
        TextBox         m_tbDomain;
        TextBox         m_tbUserName;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose ();
            }
            base.Dispose (disposing);
        }

        private void InitializeComponent ()
        {
            this.m_btnGrant = new System.Windows.Forms.Button ();
            this.m_lblDomain = new System.Windows.Forms.Label ();
            this.m_lblUserName = new System.Windows.Forms.Label ();
            this.m_tbDomain = new System.Windows.Forms.TextBox ();
            this.m_tbUserName = new System.Windows.Forms.TextBox ();

            this.SuspendLayout ();
            // 
            // m_btnGrant
            //   
            this.m_btnGrant.Font = new System.Drawing.Font ("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_btnGrant.Location = new System.Drawing.Point (12, 116);
            this.m_btnGrant.Name = "m_btnGrant";
            this.m_btnGrant.Size = new System.Drawing.Size (314, 78);
            this.m_btnGrant.TabIndex = 0;
            this.m_btnGrant.Text = "Click to grant above user\r\n access to the ZALTERIX ExPresso database";
            this.m_btnGrant.UseVisualStyleBackColor = true;
            this.m_btnGrant.Click += new System.EventHandler (this.m_btnGrant_Click);
            // 
            // m_lblDomain
            // 
            this.m_lblDomain.Location = new System.Drawing.Point (12, 22);
            this.m_lblDomain.Name = "m_lblDomain";
            this.m_lblDomain.Size = new System.Drawing.Size (67, 23);
            this.m_lblDomain.TabIndex = 1;
            this.m_lblDomain.Text = "Domain";
            this.m_lblDomain.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_lblUserName
            // 
            this.m_lblUserName.Location = new System.Drawing.Point (12, 64);
            this.m_lblUserName.Name = "m_lblUserName";
            this.m_lblUserName.Size = new System.Drawing.Size (67, 23);
            this.m_lblUserName.TabIndex = 1;
            this.m_lblUserName.Text = "User name";
            this.m_lblUserName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_tbDomain
            // 
            this.m_tbDomain.Location = new System.Drawing.Point (101, 25);
            this.m_tbDomain.Name = "m_tbDomain";
            this.m_tbDomain.Size = new System.Drawing.Size (225, 20);
            this.m_tbDomain.TabIndex = 2;
            // 
            // m_tbUserName
            // 
            this.m_tbUserName.Location = new System.Drawing.Point (101, 66);
            this.m_tbUserName.Name = "m_tbUserName";
            this.m_tbUserName.Size = new System.Drawing.Size (225, 20);
            this.m_tbUserName.TabIndex = 2;
            // 
            // GrantAccessFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size (338, 216);
            this.Controls.Add (this.m_tbUserName);
            this.Controls.Add (this.m_tbDomain);
            this.Controls.Add (this.m_lblUserName);
            this.Controls.Add (this.m_lblDomain);
            this.Controls.Add (this.m_btnGrant);
            this.Name = "GrantAccessFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Grant access to database";
            this.Load += new System.EventHandler (this.GrantAccessFrm_Load);
            this.ResumeLayout (false);
            this.PerformLayout ();
        }
        #endregion
    }
}
