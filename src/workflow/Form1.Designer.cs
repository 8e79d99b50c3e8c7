namespace WorkFlow
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblServer1 = new System.Windows.Forms.Label();
            this.txtServer1 = new System.Windows.Forms.TextBox();
            this.grpLogin1 = new System.Windows.Forms.GroupBox();
            this.MesLoginMode = new System.Windows.Forms.Label();
            this.rbWinAuth1 = new System.Windows.Forms.RadioButton();
            this.rbSqlAuth1 = new System.Windows.Forms.RadioButton();
            this.lblUser1 = new System.Windows.Forms.Label();
            this.txtUser1 = new System.Windows.Forms.TextBox();
            this.lblPass1 = new System.Windows.Forms.Label();
            this.txtPass1 = new System.Windows.Forms.TextBox();
            this.lblDb1 = new System.Windows.Forms.Label();
            this.cmbDatabases1 = new System.Windows.Forms.ComboBox();
            this.chkSameAsFirst = new System.Windows.Forms.CheckBox();
            this.lblServer2 = new System.Windows.Forms.Label();
            this.txtServer2 = new System.Windows.Forms.TextBox();
            this.grpLogin2 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.rbWinAuth2 = new System.Windows.Forms.RadioButton();
            this.rbSqlAuth2 = new System.Windows.Forms.RadioButton();
            this.lblUser2 = new System.Windows.Forms.Label();
            this.txtUser2 = new System.Windows.Forms.TextBox();
            this.lblPass2 = new System.Windows.Forms.Label();
            this.txtPass2 = new System.Windows.Forms.TextBox();
            this.lblDb2 = new System.Windows.Forms.Label();
            this.cmbDatabases2 = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.ExportButton = new System.Windows.Forms.Button();
            this.grpLogin1.SuspendLayout();
            this.grpLogin2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblServer1
            // 
            this.lblServer1.Location = new System.Drawing.Point(9, 27);
            this.lblServer1.Name = "lblServer1";
            this.lblServer1.Size = new System.Drawing.Size(100, 23);
            this.lblServer1.TabIndex = 0;
            this.lblServer1.Text = "MESDB Server:";
            // 
            // txtServer1
            // 
            this.txtServer1.Location = new System.Drawing.Point(137, 27);
            this.txtServer1.Name = "txtServer1";
            this.txtServer1.Size = new System.Drawing.Size(181, 20);
            this.txtServer1.TabIndex = 1;
            this.txtServer1.TextChanged += new System.EventHandler(this.txtServer1_TextChanged);
            // 
            // grpLogin1
            // 
            this.grpLogin1.Controls.Add(this.MesLoginMode);
            this.grpLogin1.Controls.Add(this.rbWinAuth1);
            this.grpLogin1.Controls.Add(this.rbSqlAuth1);
            this.grpLogin1.Location = new System.Drawing.Point(4, 49);
            this.grpLogin1.Name = "grpLogin1";
            this.grpLogin1.Size = new System.Drawing.Size(407, 51);
            this.grpLogin1.TabIndex = 2;
            this.grpLogin1.TabStop = false;
            // 
            // MesLoginMode
            // 
            this.MesLoginMode.AutoSize = true;
            this.MesLoginMode.Location = new System.Drawing.Point(5, 23);
            this.MesLoginMode.Name = "MesLoginMode";
            this.MesLoginMode.Size = new System.Drawing.Size(110, 13);
            this.MesLoginMode.TabIndex = 2;
            this.MesLoginMode.Text = "Login Mode (MESDB)";
            // 
            // rbWinAuth1
            // 
            this.rbWinAuth1.Checked = true;
            this.rbWinAuth1.Location = new System.Drawing.Point(133, 16);
            this.rbWinAuth1.Name = "rbWinAuth1";
            this.rbWinAuth1.Size = new System.Drawing.Size(84, 20);
            this.rbWinAuth1.TabIndex = 0;
            this.rbWinAuth1.TabStop = true;
            this.rbWinAuth1.Text = "Windows Authentication";
            this.rbWinAuth1.CheckedChanged += new System.EventHandler(this.rbAuth1_CheckedChanged);
            // 
            // rbSqlAuth1
            // 
            this.rbSqlAuth1.Location = new System.Drawing.Point(223, 18);
            this.rbSqlAuth1.Name = "rbSqlAuth1";
            this.rbSqlAuth1.Size = new System.Drawing.Size(91, 19);
            this.rbSqlAuth1.TabIndex = 1;
            this.rbSqlAuth1.Text = "SQL Server Authentication";
            this.rbSqlAuth1.CheckedChanged += new System.EventHandler(this.rbAuth1_CheckedChanged);
            // 
            // lblUser1
            // 
            this.lblUser1.Location = new System.Drawing.Point(10, 107);
            this.lblUser1.Name = "lblUser1";
            this.lblUser1.Size = new System.Drawing.Size(73, 21);
            this.lblUser1.TabIndex = 3;
            this.lblUser1.Text = "Username:";
            // 
            // txtUser1
            // 
            this.txtUser1.Location = new System.Drawing.Point(137, 104);
            this.txtUser1.Name = "txtUser1";
            this.txtUser1.Size = new System.Drawing.Size(181, 20);
            this.txtUser1.TabIndex = 4;
            this.txtUser1.TextChanged += new System.EventHandler(this.txtUser1_TextChanged);
            // 
            // lblPass1
            // 
            this.lblPass1.Location = new System.Drawing.Point(11, 132);
            this.lblPass1.Name = "lblPass1";
            this.lblPass1.Size = new System.Drawing.Size(62, 20);
            this.lblPass1.TabIndex = 5;
            this.lblPass1.Text = "Password:";
            // 
            // txtPass1
            // 
            this.txtPass1.Location = new System.Drawing.Point(137, 130);
            this.txtPass1.Name = "txtPass1";
            this.txtPass1.PasswordChar = '*';
            this.txtPass1.Size = new System.Drawing.Size(181, 20);
            this.txtPass1.TabIndex = 6;
            this.txtPass1.TextChanged += new System.EventHandler(this.txtPass1_TextChanged);
            // 
            // lblDb1
            // 
            this.lblDb1.Location = new System.Drawing.Point(11, 167);
            this.lblDb1.Name = "lblDb1";
            this.lblDb1.Size = new System.Drawing.Size(100, 23);
            this.lblDb1.TabIndex = 7;
            this.lblDb1.Text = "Select MESDB:";
            // 
            // cmbDatabases1
            // 
            this.cmbDatabases1.Location = new System.Drawing.Point(137, 164);
            this.cmbDatabases1.Name = "cmbDatabases1";
            this.cmbDatabases1.Size = new System.Drawing.Size(181, 21);
            this.cmbDatabases1.TabIndex = 8;
            this.cmbDatabases1.DropDown += new System.EventHandler(this.cmbDatabases1_DropDown);
            // 
            // chkSameAsFirst
            // 
            this.chkSameAsFirst.Location = new System.Drawing.Point(17, 19);
            this.chkSameAsFirst.Name = "chkSameAsFirst";
            this.chkSameAsFirst.Size = new System.Drawing.Size(139, 22);
            this.chkSameAsFirst.TabIndex = 9;
            this.chkSameAsFirst.Text = "Use same as MESDB";
            this.chkSameAsFirst.CheckedChanged += new System.EventHandler(this.chkSameAsFirst_CheckedChanged);
            // 
            // lblServer2
            // 
            this.lblServer2.Location = new System.Drawing.Point(16, 44);
            this.lblServer2.Name = "lblServer2";
            this.lblServer2.Size = new System.Drawing.Size(100, 23);
            this.lblServer2.TabIndex = 10;
            this.lblServer2.Text = "RepoDB Server:";
            // 
            // txtServer2
            // 
            this.txtServer2.Location = new System.Drawing.Point(137, 44);
            this.txtServer2.Name = "txtServer2";
            this.txtServer2.Size = new System.Drawing.Size(181, 20);
            this.txtServer2.TabIndex = 11;
            this.txtServer2.TextChanged += new System.EventHandler(this.txtServer2_TextChanged);
            // 
            // grpLogin2
            // 
            this.grpLogin2.Controls.Add(this.label1);
            this.grpLogin2.Controls.Add(this.rbWinAuth2);
            this.grpLogin2.Controls.Add(this.rbSqlAuth2);
            this.grpLogin2.Location = new System.Drawing.Point(6, 70);
            this.grpLogin2.Name = "grpLogin2";
            this.grpLogin2.Size = new System.Drawing.Size(405, 51);
            this.grpLogin2.TabIndex = 12;
            this.grpLogin2.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(113, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Login Mode (RepoDB)";
            // 
            // rbWinAuth2
            // 
            this.rbWinAuth2.Checked = true;
            this.rbWinAuth2.Location = new System.Drawing.Point(155, 16);
            this.rbWinAuth2.Name = "rbWinAuth2";
            this.rbWinAuth2.Size = new System.Drawing.Size(84, 23);
            this.rbWinAuth2.TabIndex = 0;
            this.rbWinAuth2.TabStop = true;
            this.rbWinAuth2.Text = "Windows Authentication";
            this.rbWinAuth2.CheckedChanged += new System.EventHandler(this.rbAuth2_CheckedChanged);
            // 
            // rbSqlAuth2
            // 
            this.rbSqlAuth2.Location = new System.Drawing.Point(280, 17);
            this.rbSqlAuth2.Name = "rbSqlAuth2";
            this.rbSqlAuth2.Size = new System.Drawing.Size(83, 24);
            this.rbSqlAuth2.TabIndex = 1;
            this.rbSqlAuth2.Text = "SQL Server Authentication";
            this.rbSqlAuth2.CheckedChanged += new System.EventHandler(this.rbAuth2_CheckedChanged);
            // 
            // lblUser2
            // 
            this.lblUser2.Location = new System.Drawing.Point(14, 127);
            this.lblUser2.Name = "lblUser2";
            this.lblUser2.Size = new System.Drawing.Size(70, 19);
            this.lblUser2.TabIndex = 13;
            this.lblUser2.Text = "Username:";
            // 
            // txtUser2
            // 
            this.txtUser2.Location = new System.Drawing.Point(137, 129);
            this.txtUser2.Name = "txtUser2";
            this.txtUser2.Size = new System.Drawing.Size(181, 20);
            this.txtUser2.TabIndex = 14;
            this.txtUser2.TextChanged += new System.EventHandler(this.txtUser2_TextChanged);
            // 
            // lblPass2
            // 
            this.lblPass2.Location = new System.Drawing.Point(14, 155);
            this.lblPass2.Name = "lblPass2";
            this.lblPass2.Size = new System.Drawing.Size(66, 17);
            this.lblPass2.TabIndex = 15;
            this.lblPass2.Text = "Password:";
            // 
            // txtPass2
            // 
            this.txtPass2.Location = new System.Drawing.Point(137, 155);
            this.txtPass2.Name = "txtPass2";
            this.txtPass2.PasswordChar = '*';
            this.txtPass2.Size = new System.Drawing.Size(181, 20);
            this.txtPass2.TabIndex = 16;
            this.txtPass2.TextChanged += new System.EventHandler(this.txtPass2_TextChanged);
            // 
            // lblDb2
            // 
            this.lblDb2.Location = new System.Drawing.Point(14, 194);
            this.lblDb2.Name = "lblDb2";
            this.lblDb2.Size = new System.Drawing.Size(92, 22);
            this.lblDb2.TabIndex = 17;
            this.lblDb2.Text = "Select RepoDB:";
            // 
            // cmbDatabases2
            // 
            this.cmbDatabases2.Location = new System.Drawing.Point(137, 193);
            this.cmbDatabases2.Name = "cmbDatabases2";
            this.cmbDatabases2.Size = new System.Drawing.Size(181, 21);
            this.cmbDatabases2.TabIndex = 18;
            this.cmbDatabases2.DropDown += new System.EventHandler(this.cmbDatabases2_DropDown);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkSameAsFirst);
            this.groupBox1.Controls.Add(this.lblServer2);
            this.groupBox1.Controls.Add(this.txtServer2);
            this.groupBox1.Controls.Add(this.grpLogin2);
            this.groupBox1.Controls.Add(this.lblUser2);
            this.groupBox1.Controls.Add(this.txtUser2);
            this.groupBox1.Controls.Add(this.lblPass2);
            this.groupBox1.Controls.Add(this.txtPass2);
            this.groupBox1.Controls.Add(this.lblDb2);
            this.groupBox1.Controls.Add(this.cmbDatabases2);
            this.groupBox1.Location = new System.Drawing.Point(501, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(432, 228);
            this.groupBox1.TabIndex = 19;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Repository ";
            // 
            // groupBox2
            // 
            this.groupBox2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.groupBox2.Controls.Add(this.lblServer1);
            this.groupBox2.Controls.Add(this.txtServer1);
            this.groupBox2.Controls.Add(this.cmbDatabases1);
            this.groupBox2.Controls.Add(this.lblDb1);
            this.groupBox2.Controls.Add(this.txtPass1);
            this.groupBox2.Controls.Add(this.lblPass1);
            this.groupBox2.Controls.Add(this.txtUser1);
            this.groupBox2.Controls.Add(this.lblUser1);
            this.groupBox2.Controls.Add(this.grpLogin1);
            this.groupBox2.Location = new System.Drawing.Point(40, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(432, 228);
            this.groupBox2.TabIndex = 20;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "MES";
            // 
            // ExportButton
            // 
            this.ExportButton.BackColor = System.Drawing.SystemColors.HotTrack;
            this.ExportButton.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.ExportButton.Enabled = false;
            this.ExportButton.FlatAppearance.BorderSize = 5;
            this.ExportButton.ForeColor = System.Drawing.SystemColors.Control;
            this.ExportButton.Location = new System.Drawing.Point(787, 256);
            this.ExportButton.Name = "ExportButton";
            this.ExportButton.Size = new System.Drawing.Size(141, 32);
            this.ExportButton.TabIndex = 21;
            this.ExportButton.Text = "Export Config";
            this.ExportButton.UseVisualStyleBackColor = false;
            this.ExportButton.Click += new System.EventHandler(this.button1_Click);
            // 
            // Form1
            // 
            this.BackColor = System.Drawing.SystemColors.HighlightText;
            this.ClientSize = new System.Drawing.Size(940, 320);
            this.Controls.Add(this.ExportButton);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "Workflow";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.Form1_Load);
            this.grpLogin1.ResumeLayout(false);
            this.grpLogin1.PerformLayout();
            this.grpLogin2.ResumeLayout(false);
            this.grpLogin2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label lblServer1;
        private System.Windows.Forms.TextBox txtServer1;
        private System.Windows.Forms.GroupBox grpLogin1;
        private System.Windows.Forms.RadioButton rbWinAuth1;
        private System.Windows.Forms.RadioButton rbSqlAuth1;
        private System.Windows.Forms.Label lblUser1;
        private System.Windows.Forms.TextBox txtUser1;
        private System.Windows.Forms.Label lblPass1;
        private System.Windows.Forms.TextBox txtPass1;
        private System.Windows.Forms.Label lblDb1;
        private System.Windows.Forms.ComboBox cmbDatabases1;
        private System.Windows.Forms.CheckBox chkSameAsFirst;
        private System.Windows.Forms.Label lblServer2;
        private System.Windows.Forms.TextBox txtServer2;
        private System.Windows.Forms.GroupBox grpLogin2;
        private System.Windows.Forms.RadioButton rbWinAuth2;
        private System.Windows.Forms.RadioButton rbSqlAuth2;
        private System.Windows.Forms.Label lblUser2;
        private System.Windows.Forms.TextBox txtUser2;
        private System.Windows.Forms.Label lblPass2;
        private System.Windows.Forms.TextBox txtPass2;
        private System.Windows.Forms.Label lblDb2;
        private System.Windows.Forms.ComboBox cmbDatabases2;
        private System.Windows.Forms.Label MesLoginMode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button ExportButton;
    }
}
