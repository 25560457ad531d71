/*
 * A Windows Forms window that opens either a serial port or a TCP connection, wraps it in a Comm
 * object, and uses that object for every exchange: reading a record chosen in a drop-down, opening
 * the RTU parameter dialog, and reading or writing a wireless instrument's configuration through
 * frames built with a ZbTask. The comm field is the shared state. Each button handler first calls
 * linked() and stops when no link exists, and opening a new link replaces comm. Replies are
 * decoded into structs or fields and turned into text for the result box, the configuration
 * control or the status label, which also receives the error messages.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace PRIVIREX
{
    public partial class Form1 : Form
    {
        private GroupBox groupBox_Link;
        private Label label1;
        private ComboBox comboBox_Port;
        private Label label2;
        private TextBox textBox_Baud;
        private Button button_OpenPort;
        private Label label3;
        private TextBox textBox_IP;
        private Label label4;
        private TextBox textBox_NetPort;
        private Button button_Connect;
        private Button button_RTU;
        private GroupBox groupBox_Data;
        private ComboBox comboBox_Cmd;
        private Label label5;
        private TextBox textBox_Group;
        private Label label6;
        private TextBox textBox_Did;
        private Button button_ReadData;
        private TextBox textBox_Result;
        private GroupBox groupBox_Cfg;
        private UserControl_Cfg userControl_Cfg;
        private Button button_ReadCfg;
        private Button button_WriteCfg;
        private Label label_Status;

        /// <summary>
        /// Only the two open handlers assign this, and nothing sets it back to null, so after a
        /// failed open the previous link keeps working.
        /// </summary>
        private Comm comm;
        /// <summary>
        /// Kept so closeLink can close it; each open handler clears both link fields before storing
        /// its own, so at most one is set.
        /// </summary>
        private SerialPort serialPort;
        private TcpClient tcpClient;

        private Task task = new Task();
        private ZbTask zb = new ZbTask();

        // 与comboBox_Cmd的各项一一对应
        private readonly byte[] readCmds = { Task.MD_MNL_RCMD, Task.MD_PARA_RCMD, Task.YB_Z_RCMD, Task.CAN_IOM_RCMD, Task.RS485_IOM_RCMD };

        /// <summary>
        /// The serial port list is read once here, so ports that appear later are not offered until
        /// a new form is built. The command drop-down is a DropDownList, so no free text can be
        /// typed into it.
        /// </summary>
        private void InitializeComponent()
        {
            groupBox_Link = new GroupBox();
            label1 = new Label();
            comboBox_Port = new ComboBox();
            label2 = new Label();
            textBox_Baud = new TextBox();
            button_OpenPort = new Button();
            label3 = new Label();
            textBox_IP = new TextBox();
            label4 = new Label();
            textBox_NetPort = new TextBox();
            button_Connect = new Button();
            button_RTU = new Button();
            groupBox_Data = new GroupBox();
            comboBox_Cmd = new ComboBox();
            label5 = new Label();
            textBox_Group = new TextBox();
            label6 = new Label();
            textBox_Did = new TextBox();
            button_ReadData = new Button();
            textBox_Result = new TextBox();
            groupBox_Cfg = new GroupBox();
            userControl_Cfg = new UserControl_Cfg("");
            button_ReadCfg = new Button();
            button_WriteCfg = new Button();
            label_Status = new Label();
            groupBox_Link.SuspendLayout();
            groupBox_Data.SuspendLayout();
            groupBox_Cfg.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox_Link
            // 
            groupBox_Link.Controls.Add(label1);
            groupBox_Link.Controls.Add(comboBox_Port);
            groupBox_Link.Controls.Add(label2);
            groupBox_Link.Controls.Add(textBox_Baud);
            groupBox_Link.Controls.Add(button_OpenPort);
            groupBox_Link.Controls.Add(label3);
            groupBox_Link.Controls.Add(textBox_IP);
            groupBox_Link.Controls.Add(label4);
            groupBox_Link.Controls.Add(textBox_NetPort);
            groupBox_Link.Controls.Add(button_Connect);
            groupBox_Link.Controls.Add(button_RTU);
            groupBox_Link.Location = new Point(12, 12);
            groupBox_Link.Name = "groupBox_Link";
            groupBox_Link.Size = new Size(600, 80);
            groupBox_Link.TabStop = false;
            groupBox_Link.Text = "通讯口";
            label1.AutoSize = true;
            label1.Location = new Point(10, 24);
            label1.Text = "串口";
            comboBox_Port.Location = new Point(60, 20);
            comboBox_Port.Name = "comboBox_Port";
            comboBox_Port.Size = new Size(130, 20);
            comboBox_Port.Items.AddRange(SerialPort.GetPortNames());
            label2.AutoSize = true;
            label2.Location = new Point(200, 24);
            label2.Text = "波特率";
            textBox_Baud.Location = new Point(245, 20);
            textBox_Baud.Name = "textBox_Baud";
            textBox_Baud.Size = new Size(60, 21);
            textBox_Baud.Text = "9600";
            button_OpenPort.Location = new Point(315, 18);
            button_OpenPort.Name = "button_OpenPort";
            button_OpenPort.Size = new Size(80, 23);
            button_OpenPort.Text = "打开串口";
            button_OpenPort.Click += new EventHandler(button_OpenPort_Click);
            label3.AutoSize = true;
            label3.Location = new Point(10, 52);
            label3.Text = "IP地址";
            textBox_IP.Location = new Point(60, 48);
            textBox_IP.Name = "textBox_IP";
            textBox_IP.Size = new Size(130, 21);
            label4.AutoSize = true;
            label4.Location = new Point(200, 52);
            label4.Text = "端口号";
            textBox_NetPort.Location = new Point(245, 48);
            textBox_NetPort.Name = "textBox_NetPort";
            textBox_NetPort.Size = new Size(60, 21);
            button_Connect.Location = new Point(315, 46);
            button_Connect.Name = "button_Connect";
            button_Connect.Size = new Size(80, 23);
            button_Connect.Text = "连接网口";
            button_Connect.Click += new EventHandler(button_Connect_Click);
            button_RTU.Location = new Point(420, 18);
            button_RTU.Name = "button_RTU";
            button_RTU.Size = new Size(90, 51);
            button_RTU.Text = "RTU配置";
            button_RTU.Click += new EventHandler(button_RTU_Click);
            // 
            // groupBox_Data
            // 
            groupBox_Data.Controls.Add(comboBox_Cmd);
            groupBox_Data.Controls.Add(label5);
            groupBox_Data.Controls.Add(textBox_Group);
            groupBox_Data.Controls.Add(label6);
            groupBox_Data.Controls.Add(textBox_Did);
            groupBox_Data.Controls.Add(button_ReadData);
            groupBox_Data.Controls.Add(textBox_Result);
            groupBox_Data.Location = new Point(12, 98);
            groupBox_Data.Name = "groupBox_Data";
            groupBox_Data.Size = new Size(600, 230);
            groupBox_Data.TabStop = false;
            groupBox_Data.Text = "数据读取";
            comboBox_Cmd.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox_Cmd.Items.AddRange(new object[] {
                "模块数据",
                "模块信息",
                "变量",
                "CAN IO模块",
                "RS485 IO模块"});
            comboBox_Cmd.Location = new Point(10, 20);
            comboBox_Cmd.Name = "comboBox_Cmd";
            comboBox_Cmd.Size = new Size(120, 20);
            label5.AutoSize = true;
            label5.Location = new Point(145, 24);
            label5.Text = "组号";
            textBox_Group.Location = new Point(180, 20);
            textBox_Group.Name = "textBox_Group";
            textBox_Group.Size = new Size(40, 21);
            textBox_Group.Text = "0";
            label6.AutoSize = true;
            label6.Location = new Point(230, 24);
            label6.Text = "编号";
            textBox_Did.Location = new Point(265, 20);
            textBox_Did.Name = "textBox_Did";
            textBox_Did.Size = new Size(40, 21);
            textBox_Did.Text = "0";
            button_ReadData.Location = new Point(315, 18);
            button_ReadData.Name = "button_ReadData";
            button_ReadData.Size = new Size(80, 23);
            button_ReadData.Text = "读取";
            button_ReadData.Click += new EventHandler(button_ReadData_Click);
            textBox_Result.Location = new Point(10, 50);
            textBox_Result.Multiline = true;
            textBox_Result.Name = "textBox_Result";
            textBox_Result.ReadOnly = true;
            textBox_Result.ScrollBars = ScrollBars.Vertical;
            textBox_Result.Size = new Size(580, 170);
            // 
            // groupBox_Cfg
            // 
            groupBox_Cfg.Controls.Add(userControl_Cfg);
            groupBox_Cfg.Controls.Add(button_ReadCfg);
            groupBox_Cfg.Controls.Add(button_WriteCfg);
            groupBox_Cfg.Location = new Point(12, 334);
            groupBox_Cfg.Name = "groupBox_Cfg";
            groupBox_Cfg.Size = new Size(600, 140);
            groupBox_Cfg.TabStop = false;
            groupBox_Cfg.Text = "仪表配置";
            userControl_Cfg.Location = new Point(6, 18);
            userControl_Cfg.Name = "userControl_Cfg";
            button_ReadCfg.Location = new Point(420, 30);
            button_ReadCfg.Name = "button_ReadCfg";
            button_ReadCfg.Size = new Size(90, 30);
            button_ReadCfg.Text = "读仪表";
            button_ReadCfg.Click += new EventHandler(button_ReadCfg_Click);
            button_WriteCfg.Location = new Point(420, 75);
            button_WriteCfg.Name = "button_WriteCfg";
            button_WriteCfg.Size = new Size(90, 30);
            button_WriteCfg.Text = "写仪表";
            button_WriteCfg.Click += new EventHandler(button_WriteCfg_Click);
            // 
            // label_Status
            // 
            label_Status.Dock = DockStyle.Bottom;
            label_Status.Name = "label_Status";
            label_Status.Size = new Size(624, 20);
            label_Status.Text = "未打开通讯口";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(624, 500);
            this.Controls.Add(groupBox_Link);
            this.Controls.Add(groupBox_Data);
            this.Controls.Add(groupBox_Cfg);
            this.Controls.Add(label_Status);
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "PRIVIREX";
            groupBox_Link.ResumeLayout(false);
            groupBox_Link.PerformLayout();
            groupBox_Data.ResumeLayout(false);
            groupBox_Data.PerformLayout();
            groupBox_Cfg.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public Form1()
        {
            InitializeComponent();
            // Starting at item 0 keeps SelectedIndex a valid readCmds index; at the default of -1
            // the first read would index outside the array.
            comboBox_Cmd.SelectedIndex = 0;
        }

        private void button_OpenPort_Click(object sender, EventArgs e)
        {
            try
            {
                // Parsing and opening happen before closeLink, so a bad port name, a non-numeric
                // baud (Convert.ToInt32 throws) or a busy port leaves the current link in place
                // and only sets the status text.
                SerialPort sp = new SerialPort(comboBox_Port.Text, Convert.ToInt32(textBox_Baud.Text));
                sp.ReadTimeout = 2000;
                sp.Open();
                closeLink();
                serialPort = sp;
                comm = new Comm(sp);
                label_Status.Text = "串口已打开：" + sp.PortName;
            }
            catch (Exception ex)
            {
                label_Status.Text = "串口打开失败：" + ex.Message;
            }
        }

        private void button_Connect_Click(object sender, EventArgs e)
        {
            try
            {
                // The TcpClient constructor connects synchronously, so a refused or unreachable
                // address throws here and, as in the serial case, the old link survives.
                TcpClient tc = new TcpClient(textBox_IP.Text, Convert.ToInt32(textBox_NetPort.Text));
                // Reads on the stream give up after 2000 ms instead of blocking for ever when the
                // peer stays silent.
                tc.GetStream().ReadTimeout = 2000;
                closeLink();
                tcpClient = tc;
                comm = new Comm(tc.GetStream());
                label_Status.Text = "网口已连接：" + textBox_IP.Text + ":" + textBox_NetPort.Text;
            }
            catch (Exception ex)
            {
                label_Status.Text = "网口连接失败：" + ex.Message;
            }
        }

        // 换用新的通讯口前关闭旧的
        private void closeLink()
        {
            // Both links are closed and cleared. comm is left alone because the caller assigns a
            // new one right after.
            if (serialPort != null)
                serialPort.Close();
            if (tcpClient != null)
                tcpClient.Close();
            serialPort = null;
            tcpClient = null;
        }

        /// <summary>
        /// When no link exists it also writes the prompt to the status label, so each caller can
        /// simply return.
        /// </summary>
        private bool linked()
        {
            if (comm == null)
                label_Status.Text = "请先打开串口或连接网口";
            return comm != null;
        }

        private void button_RTU_Click(object sender, EventArgs e)
        {
            if (!linked())
                return;
            // The modal dialog shares this form's Comm; using disposes it once ShowDialog returns.
            using (RTUPara rtu = new RTUPara(comm))
            {
                rtu.ShowDialog(this);
            }
        }

        private void button_ReadData_Click(object sender, EventArgs e)
        {
            byte dgrop, did;
            // adr stays null unless the chosen parser reports an address, and that decides whether
            // the address part is shown.
            string adr = null, str;
            int ret;

            if (!linked())
                return;
            try
            {
                // Group and number go through Convert.ToByte, so text outside 0 to 255 throws and
                // is reported as a read failure.
                byte[] buf = comm.request(null, readCmds[comboBox_Cmd.SelectedIndex],
                    Convert.ToByte(textBox_Group.Text), Convert.ToByte(textBox_Did.Text));
                if (buf == null)
                {
                    label_Status.Text = "读取无应答";
                    return;
                }

                // Items 3 and 4 share the default branch. Only the command byte sent differs, and
                // both replies are parsed as IOMConfig. Only the first two branches yield an
                // address.
                switch (comboBox_Cmd.SelectedIndex)
                {
                    case 0:
                        MdNmlData nmlData;
                        ret = task.normalPara(buf, out dgrop, out did, out adr, out nmlData);
                        str = showRecord(nmlData);
                        break;
                    case 1:
                        MdParaData paraData;
                        ret = task.normalInfo(buf, out dgrop, out did, out adr, out paraData);
                        str = showRecord(paraData);
                        break;
                    case 2:
                        MessageFrame frame;
                        ret = task.normalbj(buf, out dgrop, out did, out frame);
                        str = showRecord(frame);
                        break;
                    default:
                        IOMConfig iompara;
                        ret = task.iomRdInfo(buf, out dgrop, out did, out iompara);
                        str = showRecord(iompara);
                        break;
                }
                // Each parser returns 0 when the reply is of another type; the result box then
                // keeps its previous text.
                if (ret == 0)
                {
                    label_Status.Text = "应答类型不符";
                    return;
                }

                // Example: group 2, number 5 and address 0001 give a first line of 组号：2    编号：5
                // 地址：0001, followed by one line per field.
                textBox_Result.Text = "组号：" + dgrop + "    编号：" + did +
                    (adr == null ? "" : "    地址：" + adr) + "\r\n" + str;
                label_Status.Text = comboBox_Cmd.Text + "读取完成";
            }
            catch (Exception ex)
            {
                label_Status.Text = "读取失败：" + ex.Message;
            }
        }

        /// <summary>
        /// 逐个列出记录的字段：数组按十六进制，ushort数组按读数
        /// </summary>
        private string showRecord(object rec)
        {
            // Marshalling the boxed record into unmanaged memory and copying it back yields its
            // raw bytes in marshalled layout. The memory is freed right after the copy.
            Type t = rec.GetType();
            int size = Marshal.SizeOf(t);
            byte[] b = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(rec, ptr, false);
            Marshal.Copy(ptr, b, 0, size);
            Marshal.FreeHGlobal(ptr);

            string str = "";
            FieldInfo[] fields = t.GetFields();
            for (int i = 0; i < fields.Length; i++)
            {
                // A non-primitive field is treated as an inline array. Its bytes run from its own
                // offset to the next field's offset, or to the record's end for the last field, so
                // the next field that GetFields returns is taken as the next one in memory.
                str += fields[i].Name + "：";
                if (fields[i].FieldType.IsPrimitive)
                    str += fields[i].GetValue(rec);
                else
                {
                    int start = (int)Marshal.OffsetOf(t, fields[i].Name);
                    int end = (i + 1 < fields.Length) ? (int)Marshal.OffsetOf(t, fields[i + 1].Name) : size;

                    // When the element type is ushort, the span is read two bytes at a time
                    // through BitConverter, so bytes 6B 00 show as 107 on a little-endian machine.
                    // Other arrays become hex text, so two zero bytes show as 0000.
                    if (fields[i].FieldType.GetFields()[0].FieldType == typeof(ushort))
                    {
                        for (int j = start; j < end; j += 2)
                            str += BitConverter.ToUInt16(b, j) + " ";
                    }
                    else
                    {
                        byte[] a = new byte[end - start], asc;
                        Array.Copy(b, start, a, 0, a.Length);
                        task.hex_asc(a, out asc, a.Length);
                        str += Encoding.ASCII.GetString(asc);
                    }
                }
                str += "\r\n";
            }
            return str;
        }

        /// <summary>
        /// 经无线模块向广播地址0xFFFF下发仪表命令，返回应答的命令；无应答或帧错误时返回-1
        /// </summary>
        private int zbRequest(byte[] buf, out byte[] data, out string from)
        {
            byte[] frame, recv_buf, send_adr, final_adr, zb_rcmd_buf, asc;
            int cmd = -1;

            data = null;
            from = null;
            // The frame is addressed to 0xFFFF, so any instrument in range may answer; only one
            // reply is read.
            zb.SendAck(new byte[] { 0xFF, 0xFF }, buf, ZbTask.ANKONG, 0, out frame);
            recv_buf = null;
            // A send result of 0 skips the receive and leaves len at 0, which is reported as no
            // reply.
            int len = (comm.send(frame, frame.Length) == 0) ? 0 : comm.receive(out recv_buf);
            if (len <= 0)
            {
                label_Status.Text = "仪表无应答";
                return -1;
            }

            // Only the len bytes actually received are passed on to be split into sender address,
            // final address and command buffer.
            byte[] rx_buf = new byte[len];
            Array.Copy(recv_buf, rx_buf, len);
            zb.revresData(rx_buf, out send_adr, out final_adr, out zb_rcmd_buf);
            // When no command buffer comes back, cmd stays -1 and the reply counts as a frame
            // error.
            if (zb_rcmd_buf != null)
                cmd = zb.recvData(zb_rcmd_buf, out data);
            if (cmd < 0)
            {
                label_Status.Text = "仪表应答帧错误";
                return -1;
            }

            zb.hex_asc(send_adr, out asc, send_adr.Length);
            from = Encoding.ASCII.GetString(asc);
            return cmd;
        }

        private unsafe void button_WriteCfg_Click(object sender, EventArgs e)
        {
            // The control returns empty text when a field is blank. This is checked before the
            // link, so it is reported even without a link, and nothing is sent.
            string text = userControl_Cfg.Text;
            byte[] data;
            string from;

            if (text == "")
            {
                label_Status.Text = "仪表配置有空项，未写入";
                return;
            }
            if (!linked())
                return;
            try
            {
                // chl:id:pl:sptime:adr:znum:bnum:name
                string[] str = text.Split(':');
                // Fields are read by position: the id is padded to 4 and the address to 16
                // characters before conversion into 2 and 8 bytes. Fewer than eight fields throws,
                // and this is reported as a write failure.
                byte[] id = new byte[2], adr = new byte[8];
                zb.sx2toi_buf(Encoding.ASCII.GetBytes(str[1].PadLeft(4, '0')), ref id);
                zb.sx2toi_buf(Encoding.ASCII.GetBytes(str[4].PadLeft(16, '0')), ref adr);
                ushort sptime = Convert.ToUInt16(str[3]);
                byte[] name = Encoding.Default.GetBytes(str[7]);

                // The request is the command byte, a zero byte, then the ComCfg written in place
                // through a pointer. The new array starts zeroed, so the unset name bytes stay 0.
                byte[] buf = new byte[2 + sizeof(ComCfg)];
                buf[0] = ZbTask.MDW_CMD;
                fixed (byte* p = &buf[2])
                {
                    ComCfg* cfg = (ComCfg*)p;
                    cfg->chl = Convert.ToByte(str[0]);
                    cfg->pl = Convert.ToByte(str[2]);
                    cfg->id[0] = id[0];
                    cfg->id[1] = id[1];
                    // Sleep time goes high byte first: 60 gives 00 3C and 300 gives 01 2C, which
                    // is how the read handler rebuilds it.
                    cfg->maxsleep[0] = (byte)(sptime >> 8);
                    cfg->maxsleep[1] = (byte)sptime;
                    cfg->xytype = ZbTask.ANKONG;
                    cfg->grpnum = Convert.ToByte(str[5]);
                    cfg->bnum = Convert.ToByte(str[6]);
                    // The route address and the destination address both receive the one address
                    // typed in the control.
                    for (int i = 0; i < 8; i++)
                    {
                        cfg->routeadr[i] = adr[i];
                        cfg->desadr[i] = adr[i];
                    }
                    // The name is cut at 16 bytes in the default encoding; the read handler trims
                    // the zero bytes left after a shorter name.
                    for (int i = 0; i < 16 && i < name.Length; i++)
                        cfg->name[i] = name[i];
                }

                // A negative result already set its own status inside zbRequest, so only
                // non-negative commands are reported here.
                int cmd = zbRequest(buf, out data, out from);
                if (cmd == ZbTask.MDW_CMD)
                    label_Status.Text = "仪表配置已写入，应答地址：" + from;
                else if (cmd >= 0)
                    label_Status.Text = "仪表应答命令不符";
            }
            catch (Exception ex)
            {
                label_Status.Text = "写仪表失败：" + ex.Message;
            }
        }

        private unsafe void button_ReadCfg_Click(object sender, EventArgs e)
        {
            byte[] data, asc;
            string from;

            if (!linked())
                return;
            try
            {
                int cmd = zbRequest(new byte[] { ZbTask.MDR_CMD, 0 }, out data, out from);
                if (cmd < 0)
                    return;
                // Checking the length against sizeof(ComCfg) before pinning keeps every pointer
                // read inside the reply.
                if (cmd != ZbTask.MDR_CMD || data.Length < sizeof(ComCfg))
                {
                    label_Status.Text = "仪表应答命令不符";
                    return;
                }

                fixed (byte* p = data)
                {
                    ComCfg* cfg = (ComCfg*)p;
                    byte[] adr = new byte[8], name = new byte[16];
                    for (int i = 0; i < 8; i++)
                        adr[i] = cfg->desadr[i];
                    for (int i = 0; i < 16; i++)
                        name[i] = cfg->name[i];

                    // The text is rebuilt in the chl:id:pl:sptime:adr:znum:bnum:name order the
                    // write handler parses. Bytes 01 2C become (1 << 8) + 44 = 300, and trailing
                    // NUL bytes are cut from the name.
                    string text = cfg->chl + ":";
                    zb.hex_asc(new byte[] { cfg->id[0], cfg->id[1] }, out asc, 2);
                    text += Encoding.ASCII.GetString(asc) + ":" + cfg->pl + ":" +
                            ((cfg->maxsleep[0] << 8) + cfg->maxsleep[1]) + ":";
                    zb.hex_asc(adr, out asc, 8);
                    text += Encoding.ASCII.GetString(asc) + ":" + cfg->grpnum + ":" + cfg->bnum + ":" +
                            Encoding.Default.GetString(name).TrimEnd('\0');
                    userControl_Cfg.Text = text;
                }
                label_Status.Text = "仪表配置已读取，应答地址：" + from;
            }
            catch (Exception ex)
            {
                label_Status.Text = "读仪表失败：" + ex.Message;
            }
        }
    }
}
