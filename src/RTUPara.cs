/*
 * Windows Forms dialog that reads a binary RTU parameter block from a device over a Comm link,
 * shows its fields in text boxes, and writes an edited block back. Reading sends the read command,
 * unmarshals the reply into an RtuPara struct, fills the boxes and keeps the struct in para.
 * Writing starts from that kept copy, overwrites the fields that have boxes, marshals it to bytes,
 * stores a CRC16 of bytes 2 onward in the first two bytes, and sends the write command. The
 * compute button derives an ID and a channel from the CRC16 of the well-site name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace PRIVIREX
{
    public partial class RTUPara : Form
    {
        private Label label1;
        private TextBox textBox_Name;
        private Button button_Read;
        private Button button_Write;
        private GroupBox groupBox_RTU;
        private TextBox textBox_rtupl;
        private Label label3;
        private TextBox textBox_rtuid;
        private Label label2;
        private TextBox textBox_rtuchl;
        private Label label4;
        private GroupBox groupBox2;
        private TextBox textBox_Baud0;
        private Label label6;
        private TextBox textBox_Station0;
        private Label label8;
        private TextBox textBox_Baud1;
        private Label label5;
        private TextBox textBox_Station1;
        private Label label7;
        private Button button_compute;
        private GroupBox groupBox3;
        private TextBox textBox_Port;
        private Label label9;
        private Label label10;
        private TextBox textBox_Mac6;
        private TextBox textBox_Mac5;
        private TextBox textBox_Mac4;
        private TextBox textBox_Mac3;
        private TextBox textBox_Mac2;
        private TextBox textBox_Mac1;
        private Label label11;
        private GroupBox groupBox4;
        private TextBox textBox_zbkey;
        private Label label13;
        private Label label12;
        private ComboBox yj_type;
        private Label label14;
        private TextBox gatebox4;
        private TextBox gatebox3;
        private TextBox gatebox2;
        private TextBox gatebox1;
        private TextBox maskbox4;
        private TextBox maskbox3;
        private TextBox maskbox2;
        private TextBox maskbox1;
        private TextBox ipbox4;
        private TextBox ipbox3;
        private TextBox ipbox2;
        private TextBox ipbox1;

        /// <summary>
        /// Link used by exchange to send a command and wait for the reply.
        /// </summary>
        private Comm comm;

        private IContainer components = null;

        /// <summary>
        /// Decodes raw replies into type, group, id and payload.
        /// </summary>
        private Task task = new Task();
        /// <summary>
        /// Provides the CRC16 used both for the name-derived ID and for the parameter checksum.
        /// </summary>
        private SerialTask st = new SerialTask();
        // 最后一次读到的参数，写参数时在其上修改（Reserved、KeyEnabled无对应输入框）
        private RtuPara para = new RtuPara();
        /// <summary>
        /// Each array lists its boxes in byte order, so box i always maps to byte i of the matching
        /// struct field.
        /// </summary>
        private TextBox[] macBoxes, ipBoxes, maskBoxes, gateBoxes;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            label1 = new Label();
            textBox_Name = new TextBox();
            button_compute = new Button();
            button_Read = new Button();
            button_Write = new Button();
            groupBox_RTU = new GroupBox();
            label14 = new Label();
            yj_type = new ComboBox();
            textBox_rtupl = new TextBox();
            label3 = new Label();
            textBox_rtuid = new TextBox();
            label2 = new Label();
            textBox_rtuchl = new TextBox();
            label4 = new Label();
            groupBox4 = new GroupBox();
            textBox_zbkey = new TextBox();
            groupBox2 = new GroupBox();
            textBox_Baud1 = new TextBox();
            label5 = new Label();
            textBox_Station1 = new TextBox();
            label7 = new Label();
            textBox_Baud0 = new TextBox();
            label6 = new Label();
            textBox_Station0 = new TextBox();
            label8 = new Label();
            groupBox3 = new GroupBox();
            label13 = new Label();
            label12 = new Label();
            textBox_Port = new TextBox();
            label9 = new Label();
            label10 = new Label();
            textBox_Mac6 = new TextBox();
            textBox_Mac5 = new TextBox();
            textBox_Mac4 = new TextBox();
            textBox_Mac3 = new TextBox();
            textBox_Mac2 = new TextBox();
            textBox_Mac1 = new TextBox();
            label11 = new Label();
            ipbox4 = new TextBox();
            ipbox3 = new TextBox();
            ipbox2 = new TextBox();
            ipbox1 = new TextBox();
            maskbox4 = new TextBox();
            maskbox3 = new TextBox();
            maskbox2 = new TextBox();
            maskbox1 = new TextBox();
            gatebox4 = new TextBox();
            gatebox3 = new TextBox();
            gatebox2 = new TextBox();
            gatebox1 = new TextBox();
            groupBox_RTU.SuspendLayout();
            groupBox4.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(11, 22);
            label1.Name = "label1";
            label1.Size = new Size(41, 12);
            label1.TabIndex = 0;
            label1.Text = "井场名";
            // 
            // textBox_Name
            // 
            textBox_Name.Location = new Point(13, 39);
            textBox_Name.MaxLength = 20;
            textBox_Name.Name = "textBox_Name";
            textBox_Name.Size = new Size(105, 21);
            textBox_Name.TabIndex = 1;
            // 
            // button_compute
            // 
            button_compute.Location = new Point(118, 37);
            button_compute.Name = "button_compute";
            button_compute.Size = new Size(56, 23);
            button_compute.TabIndex = 2;
            button_compute.Text = "计算";
            button_compute.UseVisualStyleBackColor = true;
            button_compute.Click += new EventHandler(button_compute_Click);
            // 
            // button_Read
            // 
            button_Read.Location = new Point(181, 302);
            button_Read.Name = "button_Read";
            button_Read.Size = new Size(79, 33);
            button_Read.TabIndex = 4;
            button_Read.Text = "读参数";
            button_Read.UseVisualStyleBackColor = true;
            button_Read.Click += new EventHandler(button_Read_Click);
            // 
            // button_Write
            // 
            button_Write.Location = new Point(375, 302);
            button_Write.Name = "button_Write";
            button_Write.Size = new Size(79, 33);
            button_Write.TabIndex = 5;
            button_Write.Text = "写参数";
            button_Write.UseVisualStyleBackColor = true;
            button_Write.Click += new EventHandler(button_Write_Click);
            // 
            // groupBox_RTU
            // 
            groupBox_RTU.Controls.Add(label14);
            groupBox_RTU.Controls.Add(yj_type);
            groupBox_RTU.Controls.Add(button_compute);
            groupBox_RTU.Controls.Add(textBox_Name);
            groupBox_RTU.Controls.Add(textBox_rtupl);
            groupBox_RTU.Controls.Add(label1);
            groupBox_RTU.Controls.Add(label3);
            groupBox_RTU.Controls.Add(textBox_rtuid);
            groupBox_RTU.Controls.Add(label2);
            groupBox_RTU.Controls.Add(textBox_rtuchl);
            groupBox_RTU.Controls.Add(label4);
            groupBox_RTU.Location = new Point(15, 12);
            groupBox_RTU.Name = "groupBox_RTU";
            groupBox_RTU.Size = new Size(302, 171);
            groupBox_RTU.TabIndex = 6;
            groupBox_RTU.TabStop = false;
            groupBox_RTU.Text = "无线配置";
            // 
            // label14
            // 
            label14.AutoSize = true;
            label14.Location = new Point(194, 22);
            label14.Name = "label14";
            label14.Size = new Size(41, 12);
            label14.TabIndex = 11;
            label14.Text = "井类型";
            // 
            // yj_type
            // 
            yj_type.FormattingEnabled = true;
            yj_type.Items.AddRange(new object[] {
                "油梁井",
                "直抽井",
                "增注井",
                "电泵井(无变频,无加热)",
                "电泵井(无变频,带加热)",
                "电泵井(带变频,无加热)",
                "配水间"});
            yj_type.Location = new Point(180, 39);
            yj_type.Name = "yj_type";
            yj_type.Size = new Size(107, 20);
            yj_type.TabIndex = 10;
            // 
            // textBox_rtupl
            // 
            textBox_rtupl.Location = new Point(210, 66);
            textBox_rtupl.Name = "textBox_rtupl";
            textBox_rtupl.Size = new Size(78, 21);
            textBox_rtupl.TabIndex = 9;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(164, 69);
            label3.Name = "label3";
            label3.Size = new Size(29, 12);
            label3.TabIndex = 8;
            label3.Text = "功率";
            // 
            // textBox_rtuid
            // 
            textBox_rtuid.Location = new Point(59, 93);
            textBox_rtuid.Name = "textBox_rtuid";
            textBox_rtuid.Size = new Size(229, 21);
            textBox_rtuid.TabIndex = 4;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(20, 96);
            label2.Name = "label2";
            label2.Size = new Size(29, 12);
            label2.TabIndex = 2;
            label2.Text = "ID号";
            // 
            // textBox_rtuchl
            // 
            textBox_rtuchl.Location = new Point(59, 66);
            textBox_rtuchl.Name = "textBox_rtuchl";
            textBox_rtuchl.Size = new Size(78, 21);
            textBox_rtuchl.TabIndex = 1;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(11, 69);
            label4.Name = "label4";
            label4.Size = new Size(41, 12);
            label4.TabIndex = 0;
            label4.Text = "通道号";
            // 
            // groupBox4
            // 
            groupBox4.Controls.Add(textBox_zbkey);
            groupBox4.Location = new Point(15, 132);
            groupBox4.Name = "groupBox4";
            groupBox4.Size = new Size(302, 51);
            groupBox4.TabIndex = 10;
            groupBox4.TabStop = false;
            groupBox4.Text = "网络密钥";
            // 
            // textBox_zbkey
            // 
            textBox_zbkey.Location = new Point(6, 20);
            textBox_zbkey.Name = "textBox_zbkey";
            textBox_zbkey.Size = new Size(274, 21);
            textBox_zbkey.TabIndex = 15;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(textBox_Baud1);
            groupBox2.Controls.Add(label5);
            groupBox2.Controls.Add(textBox_Station1);
            groupBox2.Controls.Add(label7);
            groupBox2.Controls.Add(textBox_Baud0);
            groupBox2.Controls.Add(label6);
            groupBox2.Controls.Add(textBox_Station0);
            groupBox2.Controls.Add(label8);
            groupBox2.Location = new Point(15, 189);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(302, 86);
            groupBox2.TabIndex = 7;
            groupBox2.TabStop = false;
            groupBox2.Text = "串口";
            // 
            // textBox_Baud1
            // 
            textBox_Baud1.Location = new Point(229, 50);
            textBox_Baud1.Name = "textBox_Baud1";
            textBox_Baud1.Size = new Size(64, 21);
            textBox_Baud1.TabIndex = 7;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(152, 53);
            label5.Name = "label5";
            label5.Size = new Size(71, 12);
            label5.TabIndex = 8;
            label5.Text = "串口1波特率";
            // 
            // textBox_Station1
            // 
            textBox_Station1.Location = new Point(229, 19);
            textBox_Station1.Name = "textBox_Station1";
            textBox_Station1.Size = new Size(64, 21);
            textBox_Station1.TabIndex = 6;
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new Point(164, 22);
            label7.Name = "label7";
            label7.Size = new Size(59, 12);
            label7.TabIndex = 5;
            label7.Text = "串口1站号";
            // 
            // textBox_Baud0
            // 
            textBox_Baud0.Location = new Point(85, 50);
            textBox_Baud0.Name = "textBox_Baud0";
            textBox_Baud0.Size = new Size(64, 21);
            textBox_Baud0.TabIndex = 2;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(8, 53);
            label6.Name = "label6";
            label6.Size = new Size(71, 12);
            label6.TabIndex = 4;
            label6.Text = "串口0波特率";
            // 
            // textBox_Station0
            // 
            textBox_Station0.Location = new Point(85, 19);
            textBox_Station0.Name = "textBox_Station0";
            textBox_Station0.Size = new Size(64, 21);
            textBox_Station0.TabIndex = 1;
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new Point(20, 22);
            label8.Name = "label8";
            label8.Size = new Size(59, 12);
            label8.TabIndex = 0;
            label8.Text = "串口0站号";
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(gatebox4);
            groupBox3.Controls.Add(gatebox3);
            groupBox3.Controls.Add(gatebox2);
            groupBox3.Controls.Add(gatebox1);
            groupBox3.Controls.Add(maskbox4);
            groupBox3.Controls.Add(maskbox3);
            groupBox3.Controls.Add(maskbox2);
            groupBox3.Controls.Add(maskbox1);
            groupBox3.Controls.Add(ipbox4);
            groupBox3.Controls.Add(ipbox3);
            groupBox3.Controls.Add(ipbox2);
            groupBox3.Controls.Add(ipbox1);
            groupBox3.Controls.Add(label13);
            groupBox3.Controls.Add(label12);
            groupBox3.Controls.Add(textBox_Port);
            groupBox3.Controls.Add(label9);
            groupBox3.Controls.Add(label10);
            groupBox3.Controls.Add(textBox_Mac6);
            groupBox3.Controls.Add(textBox_Mac5);
            groupBox3.Controls.Add(textBox_Mac4);
            groupBox3.Controls.Add(textBox_Mac3);
            groupBox3.Controls.Add(textBox_Mac2);
            groupBox3.Controls.Add(textBox_Mac1);
            groupBox3.Controls.Add(label11);
            groupBox3.Location = new Point(323, 12);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(293, 171);
            groupBox3.TabIndex = 8;
            groupBox3.TabStop = false;
            groupBox3.Text = "网口";
            // 
            // label13
            // 
            label13.AutoSize = true;
            label13.Location = new Point(14, 107);
            label13.Name = "label13";
            label13.Size = new Size(53, 12);
            label13.TabIndex = 12;
            label13.Text = "默认网关";
            // 
            // label12
            // 
            label12.AutoSize = true;
            label12.Location = new Point(14, 82);
            label12.Name = "label12";
            label12.Size = new Size(53, 12);
            label12.TabIndex = 10;
            label12.Text = "子网掩码";
            // 
            // textBox_Port
            // 
            textBox_Port.Location = new Point(74, 134);
            textBox_Port.Name = "textBox_Port";
            textBox_Port.Size = new Size(69, 21);
            textBox_Port.TabIndex = 8;
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new Point(26, 137);
            label9.Name = "label9";
            label9.Size = new Size(41, 12);
            label9.TabIndex = 9;
            label9.Text = "端口号";
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new Point(26, 53);
            label10.Name = "label10";
            label10.Size = new Size(41, 12);
            label10.TabIndex = 7;
            label10.Text = "IP地址";
            // 
            // textBox_Mac6
            // 
            textBox_Mac6.Location = new Point(249, 19);
            textBox_Mac6.Name = "textBox_Mac6";
            textBox_Mac6.Size = new Size(35, 21);
            textBox_Mac6.TabIndex = 6;
            // 
            // textBox_Mac5
            // 
            textBox_Mac5.Location = new Point(214, 19);
            textBox_Mac5.Name = "textBox_Mac5";
            textBox_Mac5.Size = new Size(35, 21);
            textBox_Mac5.TabIndex = 5;
            // 
            // textBox_Mac4
            // 
            textBox_Mac4.Location = new Point(179, 19);
            textBox_Mac4.Name = "textBox_Mac4";
            textBox_Mac4.Size = new Size(35, 21);
            textBox_Mac4.TabIndex = 4;
            // 
            // textBox_Mac3
            // 
            textBox_Mac3.Location = new Point(144, 19);
            textBox_Mac3.Name = "textBox_Mac3";
            textBox_Mac3.Size = new Size(35, 21);
            textBox_Mac3.TabIndex = 3;
            // 
            // textBox_Mac2
            // 
            textBox_Mac2.Location = new Point(109, 19);
            textBox_Mac2.Name = "textBox_Mac2";
            textBox_Mac2.Size = new Size(35, 21);
            textBox_Mac2.TabIndex = 2;
            // 
            // textBox_Mac1
            // 
            textBox_Mac1.Location = new Point(74, 19);
            textBox_Mac1.Name = "textBox_Mac1";
            textBox_Mac1.Size = new Size(35, 21);
            textBox_Mac1.TabIndex = 1;
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new Point(20, 25);
            label11.Name = "label11";
            label11.Size = new Size(47, 12);
            label11.TabIndex = 0;
            label11.Text = "MAC地址";
            // 
            // ipbox4
            // 
            ipbox4.Location = new Point(181, 50);
            ipbox4.Name = "ipbox4";
            ipbox4.Size = new Size(35, 21);
            ipbox4.TabIndex = 16;
            // 
            // ipbox3
            // 
            ipbox3.Location = new Point(146, 50);
            ipbox3.Name = "ipbox3";
            ipbox3.Size = new Size(35, 21);
            ipbox3.TabIndex = 15;
            // 
            // ipbox2
            // 
            ipbox2.Location = new Point(111, 50);
            ipbox2.Name = "ipbox2";
            ipbox2.Size = new Size(35, 21);
            ipbox2.TabIndex = 14;
            // 
            // ipbox1
            // 
            ipbox1.Location = new Point(76, 50);
            ipbox1.Name = "ipbox1";
            ipbox1.Size = new Size(35, 21);
            ipbox1.TabIndex = 13;
            // 
            // maskbox4
            // 
            maskbox4.Location = new Point(181, 75);
            maskbox4.Name = "maskbox4";
            maskbox4.Size = new Size(35, 21);
            maskbox4.TabIndex = 20;
            // 
            // maskbox3
            // 
            maskbox3.Location = new Point(146, 75);
            maskbox3.Name = "maskbox3";
            maskbox3.Size = new Size(35, 21);
            maskbox3.TabIndex = 19;
            // 
            // maskbox2
            // 
            maskbox2.Location = new Point(111, 75);
            maskbox2.Name = "maskbox2";
            maskbox2.Size = new Size(35, 21);
            maskbox2.TabIndex = 18;
            // 
            // maskbox1
            // 
            maskbox1.Location = new Point(76, 75);
            maskbox1.Name = "maskbox1";
            maskbox1.Size = new Size(35, 21);
            maskbox1.TabIndex = 17;
            // 
            // gatebox4
            // 
            gatebox4.Location = new Point(181, 98);
            gatebox4.Name = "gatebox4";
            gatebox4.Size = new Size(35, 21);
            gatebox4.TabIndex = 24;
            // 
            // gatebox3
            // 
            gatebox3.Location = new Point(146, 98);
            gatebox3.Name = "gatebox3";
            gatebox3.Size = new Size(35, 21);
            gatebox3.TabIndex = 23;
            // 
            // gatebox2
            // 
            gatebox2.Location = new Point(111, 98);
            gatebox2.Name = "gatebox2";
            gatebox2.Size = new Size(35, 21);
            gatebox2.TabIndex = 22;
            // 
            // gatebox1
            // 
            gatebox1.Location = new Point(76, 98);
            gatebox1.Name = "gatebox1";
            gatebox1.Size = new Size(35, 21);
            gatebox1.TabIndex = 21;
            // 
            // RTUPara
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(624, 341);
            this.Controls.Add(groupBox3);
            this.Controls.Add(groupBox4);
            this.Controls.Add(groupBox2);
            this.Controls.Add(groupBox_RTU);
            this.Controls.Add(button_Write);
            this.Controls.Add(button_Read);
            this.Name = "RTUPara";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "RTU配置";
            groupBox_RTU.ResumeLayout(false);
            groupBox_RTU.PerformLayout();
            groupBox4.ResumeLayout(false);
            groupBox4.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The box arrays must be built after InitializeComponent, which creates the boxes.
        /// </summary>
        public RTUPara(Comm com)
        {
            InitializeComponent();
            comm = com;
            macBoxes = new TextBox[] { textBox_Mac1, textBox_Mac2, textBox_Mac3, textBox_Mac4, textBox_Mac5, textBox_Mac6 };
            ipBoxes = new TextBox[] { ipbox1, ipbox2, ipbox3, ipbox4 };
            maskBoxes = new TextBox[] { maskbox1, maskbox2, maskbox3, maskbox4 };
            gateBoxes = new TextBox[] { gatebox1, gatebox2, gatebox3, gatebox4 };
        }

        /// <summary>
        /// Fills in the ID and channel from the name and changes nothing on the device; any
        /// exception is swallowed and the boxes stay as they were.
        /// </summary>
        private void button_compute_Click(object sender, EventArgs e)
        {
            try
            {
                byte[] by = Encoding.Default.GetBytes(textBox_Name.Text);
                ushort id = st.CRC16(by, (ushort)by.Length);
                // Channel = id % 16 + 11, so it always falls in 11..26. For example, a CRC of
                // 0x1A2B gives 6699 % 16 = 11, so the channel is 22 and the ID box shows "1A2B".
                ushort chl = (ushort)(id % 16 + 11);
                // Hex output has no zero padding, so 0x00AB shows as "AB"; the write path parses
                // it back with base 16.
                textBox_rtuid.Text = Convert.ToString(id, 16).ToUpper();
                textBox_rtuchl.Text = Convert.ToString(chl);
            }
            catch
            { }
        }

        /// <summary>
        /// 下发命令，应答与命令类型相同时返回应答的数据，否则返回null
        /// </summary>
        private byte[] exchange(byte[] rec, byte dtype)
        {
            byte rtype, dgrop, did;
            byte[] data;

            // The read command passes null as the data to send.
            byte[] buf = comm.request(rec, dtype, 0, 0);
            if (buf == null)
                return null;
            task.recvData(buf, out rtype, out dgrop, out did, out data);
            // A reply of a different type counts as no reply, just like a null buffer.
            return (rtype == dtype) ? data : null;
        }

        private unsafe void button_Read_Click(object sender, EventArgs e)
        {
            try
            {
                // The reply must hold at least one whole struct; any extra bytes beyond size are
                // ignored.
                int size = Marshal.SizeOf(para);
                byte[] data = exchange(null, Task.RPCCOM_PARA_RCMD);
                if (data == null || data.Length < size)
                {
                    this.Text = "RTU配置：读参数无应答";
                    return;
                }

                // The struct is rebuilt through unmanaged memory because it contains fixed buffers
                // laid out by marshaling.
                IntPtr ptr = Marshal.AllocHGlobal(size);
                Marshal.Copy(data, 0, ptr, size);
                RtuPara p = (RtuPara)Marshal.PtrToStructure(ptr, typeof(RtuPara));
                Marshal.FreeHGlobal(ptr);

                textBox_Name.Text = getString(&p.name.FixedElementField, 20);
                // The stored byte is used directly as the combo index into the seven well types.
                yj_type.SelectedIndex = p.yj_type;
                textBox_rtuchl.Text = p.Channel.ToString();
                textBox_rtupl.Text = p.PowerLevel.ToString();
                textBox_rtuid.Text = Convert.ToString(p.id, 16).ToUpper();
                textBox_Station0.Text = p.us0_station.ToString();
                textBox_Baud0.Text = p.us0_baud.ToString();
                textBox_Station1.Text = p.us1_station.ToString();
                textBox_Baud1.Text = p.us1_baud.ToString();
                // The MAC address is shown as two-digit hex ("X2", 10 → "0A"); the IP, mask and
                // gateway are shown in decimal.
                showBytes(&p.net_id.FixedElementField, macBoxes, "X2");
                showBytes(&p.net_ip.FixedElementField, ipBoxes, "D");
                showBytes(&p.net_mask.FixedElementField, maskBoxes, "D");
                showBytes(&p.net_gateway.FixedElementField, gateBoxes, "D");
                textBox_Port.Text = p.net_port.ToString();
                textBox_zbkey.Text = getString(&p.Key.FixedElementField, 32);

                // para is replaced only after every box has been filled. If anything throws
                // midway, some boxes may already be updated while para keeps the previous read.
                para = p;
                this.Text = "RTU配置：读参数成功";
            }
            catch (Exception ex)
            {
                this.Text = "RTU配置：读参数失败，" + ex.Message;
            }
        }

        private unsafe void button_Write_Click(object sender, EventArgs e)
        {
            // RtuPara is a struct, so p is a copy. A failed conversion leaves para untouched.
            RtuPara p = para;

            try
            {
                setString(&p.name.FixedElementField, 20, textBox_Name.Text);
                // An empty selection gives index -1, which Convert.ToByte rejects with an
                // OverflowException, and the catch reports it.
                p.yj_type = Convert.ToByte(yj_type.SelectedIndex);
                // Empty or non-numeric text throws a FormatException, and out-of-range values such
                // as "300" for a byte throw an OverflowException; both abort the write before
                // anything is sent.
                p.Channel = Convert.ToByte(textBox_rtuchl.Text);
                p.PowerLevel = Convert.ToByte(textBox_rtupl.Text);
                p.id = Convert.ToUInt16(textBox_rtuid.Text, 16);
                p.us0_station = Convert.ToByte(textBox_Station0.Text);
                p.us0_baud = Convert.ToUInt16(textBox_Baud0.Text);
                p.us1_station = Convert.ToByte(textBox_Station1.Text);
                p.us1_baud = Convert.ToUInt16(textBox_Baud1.Text);
                // The bases match showBytes: hex for the MAC, decimal for the addresses.
                takeBytes(&p.net_id.FixedElementField, macBoxes, 16);
                takeBytes(&p.net_ip.FixedElementField, ipBoxes, 10);
                takeBytes(&p.net_mask.FixedElementField, maskBoxes, 10);
                takeBytes(&p.net_gateway.FixedElementField, gateBoxes, 10);
                p.net_port = Convert.ToUInt16(textBox_Port.Text);
                setString(&p.Key.FixedElementField, 32, textBox_zbkey.Text);

                // Serialize the struct back into the exact byte layout that the read path expects.
                byte[] rec = new byte[Marshal.SizeOf(p)];
                IntPtr ptr = Marshal.AllocHGlobal(rec.Length);
                Marshal.StructureToPtr(p, ptr, false);
                Marshal.Copy(ptr, rec, 0, rec.Length);
                Marshal.FreeHGlobal(ptr);

                // 参数CRC：第2字节至末尾
                byte[] body = new byte[rec.Length - 2];
                Array.Copy(rec, 2, body, 0, body.Length);
                // The CRC covers the bytes after the checksum position, so it must be computed
                // after every field is set.
                p.Checksum = st.CRC16(body, (ushort)body.Length);
                // The checksum is written into rec[0] and rec[1] in BitConverter's byte order.
                Array.Copy(BitConverter.GetBytes(p.Checksum), rec, 2);

                if (exchange(rec, Task.RPCCOM_PARA_WCMD) == null)
                {
                    this.Text = "RTU配置：写参数无应答";
                    return;
                }
                // Only an acknowledged write becomes the new base for later edits.
                para = p;
                this.Text = "RTU配置：写参数成功";
            }
            catch (Exception ex)
            {
                this.Text = "RTU配置：写参数失败，" + ex.Message;
            }
        }

        /// <summary>
        /// Decodes len bytes with the system default code page and drops trailing NUL padding.
        /// </summary>
        private unsafe string getString(byte* p, int len)
        {
            byte[] b = new byte[len];
            for (int i = 0; i < len; i++)
                b[i] = p[i];
            return Encoding.Default.GetString(b).TrimEnd('\0');
        }

        /// <summary>
        /// Encodes with the default code page, truncates to len bytes and zero-fills the rest. A
        /// 20-character name can need more than 20 bytes in a double-byte code page, and then it is
        /// cut at the byte limit.
        /// </summary>
        private unsafe void setString(byte* p, int len, string str)
        {
            byte[] b = Encoding.Default.GetBytes(str);
            for (int i = 0; i < len; i++)
                p[i] = (i < b.Length) ? b[i] : (byte)0;
        }

        /// <summary>
        /// Reads exactly boxes.Length bytes from p, so the array length sets how many bytes of the
        /// field are used.
        /// </summary>
        private unsafe void showBytes(byte* p, TextBox[] boxes, string format)
        {
            for (int i = 0; i < boxes.Length; i++)
                boxes[i].Text = p[i].ToString(format);
        }

        /// <summary>
        /// Writes boxes.Length bytes. Text outside 0..255 (for example "256", or "100" in base 16)
        /// throws, and bytes already written into the struct copy stay changed.
        /// </summary>
        private unsafe void takeBytes(byte* p, TextBox[] boxes, int fromBase)
        {
            for (int i = 0; i < boxes.Length; i++)
                p[i] = Convert.ToByte(boxes[i].Text, fromBase);
        }
    }
}
