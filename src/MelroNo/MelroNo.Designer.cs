namespace MelroNo
{
    partial class MelroNo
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MelroNo));
            this.panel1 = new System.Windows.Forms.Panel();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.lbl_count = new System.Windows.Forms.Label();
            this.btn_export_offline = new System.Windows.Forms.Button();
            this.btn_export_rfid = new System.Windows.Forms.Button();
            this.btn_export_ssid = new System.Windows.Forms.Button();
            this.btn_create_paras = new System.Windows.Forms.Button();
            this.btn_export_paras = new System.Windows.Forms.Button();
            this.btn_export_apn = new System.Windows.Forms.Button();
            this.btn_import = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.cbb_comm_password = new System.Windows.Forms.ComboBox();
            this.ckb_comm_usb = new System.Windows.Forms.CheckBox();
            this.ckb_comm_auto = new System.Windows.Forms.CheckBox();
            this.btn_comm_close = new System.Windows.Forms.Button();
            this.btn_comm_open = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.cbb_comm_baud = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbb_comm_port = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.serialPort = new System.IO.Ports.SerialPort(this.components);
            this.timerCmdWait = new System.Windows.Forms.Timer(this.components);
            this.timerCheck = new System.Windows.Forms.Timer(this.components);
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.timerXmodemWait = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btn_cancel);
            this.panel1.Controls.Add(this.lbl_count);
            this.panel1.Controls.Add(this.btn_export_offline);
            this.panel1.Controls.Add(this.btn_export_rfid);
            this.panel1.Controls.Add(this.btn_export_ssid);
            this.panel1.Controls.Add(this.btn_create_paras);
            this.panel1.Controls.Add(this.btn_export_paras);
            this.panel1.Controls.Add(this.btn_export_apn);
            this.panel1.Controls.Add(this.btn_import);
            this.panel1.Controls.Add(this.progressBar1);
            this.panel1.Controls.Add(this.cbb_comm_password);
            this.panel1.Controls.Add(this.ckb_comm_usb);
            this.panel1.Controls.Add(this.ckb_comm_auto);
            this.panel1.Controls.Add(this.btn_comm_close);
            this.panel1.Controls.Add(this.btn_comm_open);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.cbb_comm_baud);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.cbb_comm_port);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(187, 446);
            this.panel1.TabIndex = 0;
            // 
            // btn_cancel
            // 
            this.btn_cancel.BackgroundImage = global::MelroNo.Properties.Resources.cancel;
            this.btn_cancel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btn_cancel.Location = new System.Drawing.Point(165, 403);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(22, 20);
            this.btn_cancel.TabIndex = 28;
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Visible = false;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // lbl_count
            // 
            this.lbl_count.Location = new System.Drawing.Point(5, 406);
            this.lbl_count.Name = "lbl_count";
            this.lbl_count.Size = new System.Drawing.Size(154, 14);
            this.lbl_count.TabIndex = 27;
            this.lbl_count.Text = "lblcount";
            this.lbl_count.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lbl_count.Visible = false;
            // 
            // btn_export_offline
            // 
            this.btn_export_offline.Location = new System.Drawing.Point(14, 254);
            this.btn_export_offline.Name = "btn_export_offline";
            this.btn_export_offline.Size = new System.Drawing.Size(157, 31);
            this.btn_export_offline.TabIndex = 25;
            this.btn_export_offline.Text = "Export offline data";
            this.btn_export_offline.UseVisualStyleBackColor = true;
            this.btn_export_offline.Click += new System.EventHandler(this.btn_export_offline_Click);
            // 
            // btn_export_rfid
            // 
            this.btn_export_rfid.Location = new System.Drawing.Point(14, 365);
            this.btn_export_rfid.Name = "btn_export_rfid";
            this.btn_export_rfid.Size = new System.Drawing.Size(157, 31);
            this.btn_export_rfid.TabIndex = 26;
            this.btn_export_rfid.Text = "Export RFID list";
            this.btn_export_rfid.UseVisualStyleBackColor = true;
            this.btn_export_rfid.Click += new System.EventHandler(this.btn_export_rfid_Click);
            // 
            // btn_export_ssid
            // 
            this.btn_export_ssid.Location = new System.Drawing.Point(14, 328);
            this.btn_export_ssid.Name = "btn_export_ssid";
            this.btn_export_ssid.Size = new System.Drawing.Size(157, 31);
            this.btn_export_ssid.TabIndex = 26;
            this.btn_export_ssid.Text = "Export WIFI SSID list";
            this.btn_export_ssid.UseVisualStyleBackColor = true;
            this.btn_export_ssid.Click += new System.EventHandler(this.btn_export_ssid_Click);
            // 
            // btn_create_paras
            // 
            this.btn_create_paras.Location = new System.Drawing.Point(14, 291);
            this.btn_create_paras.Name = "btn_create_paras";
            this.btn_create_paras.Size = new System.Drawing.Size(157, 31);
            this.btn_create_paras.TabIndex = 26;
            this.btn_create_paras.Text = "Create default para";
            this.btn_create_paras.UseVisualStyleBackColor = true;
            this.btn_create_paras.Click += new System.EventHandler(this.btn_create_paras_Click);
            // 
            // btn_export_paras
            // 
            this.btn_export_paras.Location = new System.Drawing.Point(14, 217);
            this.btn_export_paras.Name = "btn_export_paras";
            this.btn_export_paras.Size = new System.Drawing.Size(157, 31);
            this.btn_export_paras.TabIndex = 24;
            this.btn_export_paras.Text = "Export default para";
            this.btn_export_paras.UseVisualStyleBackColor = true;
            this.btn_export_paras.Click += new System.EventHandler(this.btn_export_paras_Click);
            // 
            // btn_export_apn
            // 
            this.btn_export_apn.Location = new System.Drawing.Point(14, 180);
            this.btn_export_apn.Name = "btn_export_apn";
            this.btn_export_apn.Size = new System.Drawing.Size(157, 31);
            this.btn_export_apn.TabIndex = 22;
            this.btn_export_apn.Text = "Export APN list";
            this.btn_export_apn.UseVisualStyleBackColor = true;
            this.btn_export_apn.Click += new System.EventHandler(this.btn_export_apn_Click);
            // 
            // btn_import
            // 
            this.btn_import.Location = new System.Drawing.Point(14, 143);
            this.btn_import.Name = "btn_import";
            this.btn_import.Size = new System.Drawing.Size(157, 31);
            this.btn_import.TabIndex = 23;
            this.btn_import.Text = "Import";
            this.btn_import.UseVisualStyleBackColor = true;
            this.btn_import.Click += new System.EventHandler(this.btn_import_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar1.Location = new System.Drawing.Point(0, 423);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(187, 23);
            this.progressBar1.TabIndex = 21;
            this.progressBar1.Visible = false;
            // 
            // cbb_comm_password
            // 
            this.cbb_comm_password.FormattingEnabled = true;
            this.cbb_comm_password.Items.AddRange(new object[] {
            "0123456789"});
            this.cbb_comm_password.Location = new System.Drawing.Point(74, 71);
            this.cbb_comm_password.Name = "cbb_comm_password";
            this.cbb_comm_password.Size = new System.Drawing.Size(100, 20);
            this.cbb_comm_password.TabIndex = 20;
            // 
            // ckb_comm_usb
            // 
            this.ckb_comm_usb.AutoSize = true;
            this.ckb_comm_usb.Checked = true;
            this.ckb_comm_usb.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckb_comm_usb.Location = new System.Drawing.Point(128, 14);
            this.ckb_comm_usb.Name = "ckb_comm_usb";
            this.ckb_comm_usb.Size = new System.Drawing.Size(42, 16);
            this.ckb_comm_usb.TabIndex = 19;
            this.ckb_comm_usb.Text = "Usb";
            this.ckb_comm_usb.UseVisualStyleBackColor = true;
            this.ckb_comm_usb.CheckedChanged += new System.EventHandler(this.ckb_comm_usb_CheckedChanged);
            // 
            // ckb_comm_auto
            // 
            this.ckb_comm_auto.AutoSize = true;
            this.ckb_comm_auto.Checked = true;
            this.ckb_comm_auto.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckb_comm_auto.Location = new System.Drawing.Point(128, 44);
            this.ckb_comm_auto.Name = "ckb_comm_auto";
            this.ckb_comm_auto.Size = new System.Drawing.Size(48, 16);
            this.ckb_comm_auto.TabIndex = 19;
            this.ckb_comm_auto.Text = "Auto";
            this.ckb_comm_auto.UseVisualStyleBackColor = true;
            this.ckb_comm_auto.CheckedChanged += new System.EventHandler(this.ckb_comm_auto_CheckedChanged);
            // 
            // btn_comm_close
            // 
            this.btn_comm_close.Location = new System.Drawing.Point(96, 98);
            this.btn_comm_close.Name = "btn_comm_close";
            this.btn_comm_close.Size = new System.Drawing.Size(75, 31);
            this.btn_comm_close.TabIndex = 18;
            this.btn_comm_close.Text = "Close";
            this.btn_comm_close.UseVisualStyleBackColor = true;
            this.btn_comm_close.Click += new System.EventHandler(this.btn_comm_close_Click);
            // 
            // btn_comm_open
            // 
            this.btn_comm_open.Location = new System.Drawing.Point(14, 99);
            this.btn_comm_open.Name = "btn_comm_open";
            this.btn_comm_open.Size = new System.Drawing.Size(75, 31);
            this.btn_comm_open.TabIndex = 17;
            this.btn_comm_open.Text = "Open";
            this.btn_comm_open.UseVisualStyleBackColor = true;
            this.btn_comm_open.Click += new System.EventHandler(this.btn_comm_open_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 75);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(59, 12);
            this.label3.TabIndex = 15;
            this.label3.Text = "Admin Pwd";
            // 
            // cbb_comm_baud
            // 
            this.cbb_comm_baud.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbb_comm_baud.Enabled = false;
            this.cbb_comm_baud.FormattingEnabled = true;
            this.cbb_comm_baud.Items.AddRange(new object[] {
            "4800",
            "9600",
            "19200",
            "38400",
            "115200"});
            this.cbb_comm_baud.Location = new System.Drawing.Point(53, 40);
            this.cbb_comm_baud.Name = "cbb_comm_baud";
            this.cbb_comm_baud.Size = new System.Drawing.Size(69, 20);
            this.cbb_comm_baud.TabIndex = 16;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 43);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 12);
            this.label2.TabIndex = 13;
            this.label2.Text = "Baud";
            // 
            // cbb_comm_port
            // 
            this.cbb_comm_port.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbb_comm_port.Enabled = false;
            this.cbb_comm_port.FormattingEnabled = true;
            this.cbb_comm_port.Location = new System.Drawing.Point(53, 10);
            this.cbb_comm_port.Name = "cbb_comm_port";
            this.cbb_comm_port.Size = new System.Drawing.Size(69, 20);
            this.cbb_comm_port.Sorted = true;
            this.cbb_comm_port.TabIndex = 14;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 12);
            this.label1.TabIndex = 12;
            this.label1.Text = "Ports";
            // 
            // richTextBox1
            // 
            this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox1.HideSelection = false;
            this.richTextBox1.Location = new System.Drawing.Point(187, 0);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(412, 446);
            this.richTextBox1.TabIndex = 1;
            this.richTextBox1.Text = "";
            this.richTextBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.richTextBox1_KeyDown);
            this.richTextBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.richTextBox1_KeyPress);
            // 
            // serialPort
            // 
            this.serialPort.BaudRate = 115200;
            this.serialPort.DtrEnable = true;
            // 
            // timerCmdWait
            // 
            this.timerCmdWait.Interval = 2000;
            this.timerCmdWait.Tick += new System.EventHandler(this.timerCmdWait_Tick);
            // 
            // timerCheck
            // 
            this.timerCheck.Enabled = true;
            this.timerCheck.Interval = 1;
            this.timerCheck.Tick += new System.EventHandler(this.timerCheck_Tick);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "(*.txt;*.fmw;*.bin)|*.txt;*.fmw;*.bin";
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.Filter = "(*.txt)|*.txt";
            // 
            // timerXmodemWait
            // 
            this.timerXmodemWait.Interval = 1000;
            this.timerXmodemWait.Tick += new System.EventHandler(this.timerXmodemWait_Tick);
            // 
            // MelroNo
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(599, 446);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(615, 484);
            this.MinimumSize = new System.Drawing.Size(615, 484);
            this.Name = "MelroNo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "File Import & Export V1.008";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.MelroNo_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.MelroNo_DragEnter);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ComboBox cbb_comm_password;
        private System.Windows.Forms.CheckBox ckb_comm_auto;
        private System.Windows.Forms.Button btn_comm_close;
        private System.Windows.Forms.Button btn_comm_open;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cbb_comm_baud;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbb_comm_port;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.Button btn_export_offline;
        private System.Windows.Forms.Button btn_create_paras;
        private System.Windows.Forms.Button btn_export_paras;
        private System.Windows.Forms.Button btn_export_apn;
        private System.Windows.Forms.Button btn_import;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.IO.Ports.SerialPort serialPort;
        private System.Windows.Forms.Timer timerCmdWait;
        private System.Windows.Forms.Timer timerCheck;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.Timer timerXmodemWait;
        private System.Windows.Forms.Label lbl_count;
        private System.Windows.Forms.CheckBox ckb_comm_usb;
        private System.Windows.Forms.Button btn_export_ssid;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.Button btn_export_rfid;
    }
}
