namespace ExPressoDBAdmin
{
    partial class LogInForm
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
            this.m_tbPpass = new System.Windows.Forms.MaskedTextBox();
            this.m_btnLogIn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_tbPpass
            // 
            this.m_tbPpass.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_tbPpass.Location = new System.Drawing.Point(73, 83);
            this.m_tbPpass.Name = "m_tbPpass";
            this.m_tbPpass.PasswordChar = '*';
            this.m_tbPpass.Size = new System.Drawing.Size(157, 26);
            this.m_tbPpass.TabIndex = 0;
            // 
            // m_btnLogIn
            // 
            this.m_btnLogIn.Location = new System.Drawing.Point(73, 134);
            this.m_btnLogIn.Name = "m_btnLogIn";
            this.m_btnLogIn.Size = new System.Drawing.Size(157, 56);
            this.m_btnLogIn.TabIndex = 1;
            this.m_btnLogIn.Text = "Log in";
            this.m_btnLogIn.UseVisualStyleBackColor = true;
            this.m_btnLogIn.Click += new System.EventHandler(this.m_btnLogIn_Click);
            // 
            // LogInForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(303, 288);
            this.Controls.Add(this.m_btnLogIn);
            this.Controls.Add(this.m_tbPpass);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LogInForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Enter password";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MaskedTextBox m_tbPpass;
        private System.Windows.Forms.Button m_btnLogIn;
    }
}
