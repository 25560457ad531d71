namespace PRIVIREX
{
    partial class UserControl_Cfg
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
            this.panel1 = new System.Windows.Forms.Panel();
            this.textBox_ybpl = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBox_ybid = new System.Windows.Forms.TextBox();
            this.textBox_ybchl = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.textBox_ybsptime = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.textBox_ybznum = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.textBox_ybbnum = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.linkLabel = new System.Windows.Forms.LinkLabel();
            this.textBox_adr = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.textBox_name = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.textBox_ybpl);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.textBox_ybid);
            this.panel1.Controls.Add(this.textBox_ybchl);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.textBox_ybsptime);
            this.panel1.Controls.Add(this.label11);
            this.panel1.Controls.Add(this.textBox_ybznum);
            this.panel1.Controls.Add(this.label10);
            this.panel1.Controls.Add(this.textBox_ybbnum);
            this.panel1.Controls.Add(this.label9);
            this.panel1.Location = new System.Drawing.Point(2, 50);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(350, 60);
            this.panel1.TabIndex = 31;
            this.panel1.Visible = false;
            // 
            // textBox_ybpl
            // 
            this.textBox_ybpl.Location = new System.Drawing.Point(278, 3);
            this.textBox_ybpl.Name = "textBox_ybpl";
            this.textBox_ybpl.Size = new System.Drawing.Size(63, 21);
            this.textBox_ybpl.TabIndex = 31;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(243, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 12);
            this.label1.TabIndex = 30;
            this.label1.Text = "功率";
            // 
            // textBox_ybid
            // 
            this.textBox_ybid.Location = new System.Drawing.Point(161, 3);
            this.textBox_ybid.Name = "textBox_ybid";
            this.textBox_ybid.Size = new System.Drawing.Size(63, 21);
            this.textBox_ybid.TabIndex = 29;
            // 
            // textBox_ybchl
            // 
            this.textBox_ybchl.Location = new System.Drawing.Point(51, 3);
            this.textBox_ybchl.Name = "textBox_ybchl";
            this.textBox_ybchl.Size = new System.Drawing.Size(63, 21);
            this.textBox_ybchl.TabIndex = 27;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(4, 6);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(41, 12);
            this.label6.TabIndex = 26;
            this.label6.Text = "通道号";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(126, 6);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(29, 12);
            this.label5.TabIndex = 28;
            this.label5.Text = "ID号";
            // 
            // textBox_ybsptime
            // 
            this.textBox_ybsptime.Location = new System.Drawing.Point(290, 32);
            this.textBox_ybsptime.Name = "textBox_ybsptime";
            this.textBox_ybsptime.Size = new System.Drawing.Size(51, 21);
            this.textBox_ybsptime.TabIndex = 24;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(231, 36);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(53, 12);
            this.label11.TabIndex = 23;
            this.label11.Text = "休眠时间";
            // 
            // textBox_ybznum
            // 
            this.textBox_ybznum.Location = new System.Drawing.Point(161, 32);
            this.textBox_ybznum.Name = "textBox_ybznum";
            this.textBox_ybznum.Size = new System.Drawing.Size(63, 21);
            this.textBox_ybznum.TabIndex = 22;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(126, 36);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(29, 12);
            this.label10.TabIndex = 21;
            this.label10.Text = "组号";
            // 
            // textBox_ybbnum
            // 
            this.textBox_ybbnum.Location = new System.Drawing.Point(51, 32);
            this.textBox_ybbnum.Name = "textBox_ybbnum";
            this.textBox_ybbnum.Size = new System.Drawing.Size(63, 21);
            this.textBox_ybbnum.TabIndex = 20;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(4, 36);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(29, 12);
            this.label9.TabIndex = 20;
            this.label9.Text = "编号";
            // 
            // linkLabel
            // 
            this.linkLabel.AutoSize = true;
            this.linkLabel.Location = new System.Drawing.Point(6, 35);
            this.linkLabel.Name = "linkLabel";
            this.linkLabel.Size = new System.Drawing.Size(53, 12);
            this.linkLabel.TabIndex = 30;
            this.linkLabel.TabStop = true;
            this.linkLabel.Text = "高级配置";
            this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // textBox_adr
            // 
            this.textBox_adr.Location = new System.Drawing.Point(219, 7);
            this.textBox_adr.Name = "textBox_adr";
            this.textBox_adr.Size = new System.Drawing.Size(124, 21);
            this.textBox_adr.TabIndex = 29;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(166, 10);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(47, 12);
            this.label8.TabIndex = 28;
            this.label8.Text = "RTU地址";
            // 
            // textBox_name
            // 
            this.textBox_name.Location = new System.Drawing.Point(53, 7);
            this.textBox_name.Name = "textBox_name";
            this.textBox_name.Size = new System.Drawing.Size(104, 21);
            this.textBox_name.TabIndex = 27;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(18, 10);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(29, 12);
            this.label7.TabIndex = 26;
            this.label7.Text = "井名";
            // 
            // UserControl_Cfg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.linkLabel);
            this.Controls.Add(this.textBox_adr);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.textBox_name);
            this.Controls.Add(this.label7);
            this.Name = "UserControl_Cfg";
            this.Size = new System.Drawing.Size(355, 115);
            this.Leave += new System.EventHandler(this.UserControl_Cfg_Leave);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox textBox_ybsptime;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox textBox_ybznum;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox textBox_ybbnum;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.LinkLabel linkLabel;
        private System.Windows.Forms.TextBox textBox_adr;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox textBox_name;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox textBox_ybpl;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox_ybid;
        private System.Windows.Forms.TextBox textBox_ybchl;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
    }
}
