/*
 * End-to-end tests that run the real Form1 against a local TCP responder (Peer), click its
 * buttons, and check both the bytes the responder received and the text shown. Private controls
 * are found by name through Peer.Find, so renaming a control in Form1 or UserControl_Cfg breaks
 * these tests. Each responder maps a request to a reply, and a null reply leaves the form with no
 * answer.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace PRIVIREX.Tests
{
    public class Form1Tests
    {
        static string Status(Form1 form)
        {
            return Peer.Find<Label>(form, "label_Status").Text;
        }

        /// <summary>
        /// Fills the address boxes and clicks connect, so Form1's own parsing and connecting run.
        /// </summary>
        static void Connect(Form1 form, int port)
        {
            Peer.Find<TextBox>(form, "textBox_IP").Text = "127.0.0.1";
            Peer.Find<TextBox>(form, "textBox_NetPort").Text = port.ToString();
            Peer.Find<Button>(form, "button_Connect").PerformClick();
        }

        /// <summary>
        /// An XBee API frame: 0x7E, length, body, checksum.
        /// </summary>
        static byte[] XBee(byte[] body)
        {
            // The checksum is 0xFF minus the low byte of the body sum. The high length byte is
            // fixed at 0, so bodies must stay under 256 bytes.
            return new byte[] { 0x7E, 0, (byte)body.Length }.Concat(body)
                .Concat(new[] { (byte)(0xFF - (byte)body.Sum(b => b)) }).ToArray();
        }

        /// <summary>
        /// The instrument 0013A200405230AA: an RX64 frame with the request's PtlHead, dtype NAME_DATA, and data.
        /// </summary>
        static byte[] Instrument(byte[] request, byte[] data)
        {
            // The request's head follows its eight transmit-header bytes (start byte, two length
            // bytes, five bytes of a 16-bit address frame). The reply keeps that head with
            // NAME_DATA swapped in and comes from a fixed 64-bit source address, which the form
            // then shows.
            byte[] head = request.Skip(8).Take(8).ToArray();
            head[5] = ZbTask.NAME_DATA;
            return XBee(Peer.Hex("800013A200405230AA2800").Concat(head).Concat(data).ToArray());
        }

        [Fact]
        public void LinkOpensFromTheWindowAndReportsWhatCannotOpen()
        {
            using (Form1 form = new Form1())
            using (Peer rtu = new Peer(request => null))
            {
                form.Show();
                Peer.Find<Button>(form, "button_RTU").PerformClick();
                Assert.Equal("请先打开串口或连接网口", Status(form));

                // Binding port 0 and then stopping the listener gives a port with nobody
                // listening, so the connect is refused.
                TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                int port = ((IPEndPoint)closed.LocalEndpoint).Port;
                closed.Stop();
                Connect(form, port);
                Assert.StartsWith("网口连接失败", Status(form));

                // An invalid device path makes the serial open throw; the form stays unlinked
                // until the final connect.
                Peer.Find<ComboBox>(form, "comboBox_Port").Text = "/dev/no-such-port";
                Peer.Find<Button>(form, "button_OpenPort").PerformClick();
                Assert.StartsWith("串口打开失败", Status(form));

                Connect(form, rtu.Port);
                Assert.Equal("网口已连接：127.0.0.1:" + rtu.Port, Status(form));
            }
        }

        /// <summary>
        /// Each case pairs a drop-down item with the command byte the form must send and a reply
        /// body. For example, AiData shows 7 107 because each ushort is read low byte first (6B 00
        /// is 107).
        /// </summary>
        [Theory]
        [InlineData(0, 0x03, "00010000" + "0104000100013C0001000C002C010700" + "6B00CF0033019701FB015F02C30227038B03EF035304B7041B057F05E305",
            "地址：0001", "slpt：60\r\nmdst：1\r\nrtxn：12\r\nyxsj：300\r\nAiData：7 107 207 307 407 ")]
        [InlineData(1, 0x04, "00010000" + "0104000144562D30303031000000000000000000" + "4D434130303031310201030200000000000000000000000000000000000000000050524956495245580000000000000000",
            "地址：0001", "dv_num：44562D30303031000000000000000000\r\nmy_code：4D43413030303131\r\nhd_ver：258\r\nsf_ver：515")]
        [InlineData(2, 0x05, "0104020301000200030004000500060007000800090010001100120013001400150016",
            "code：1\r\nmtype：4\r\nMessageGroup：2\r\nMessageSerial：3", "data：1 2 3 4 5 6 7 8 9 16 17 18 19 20 21 22 ")]
        [InlineData(3, 0x30, "0102030A0001000208000000050001C1", "module_type：1", "reg_num：8\r\nReservedConfig：0000\r\nerr_count：5\r\nstate：1\r\nLabel：193")]
        public void ReadShowsTheParsedRecord(int item, byte dtype, string data, string shown, string alsoShown)
        {
            // The responder echoes the request's command, group and number, so the reply type
            // always matches and only the parsing is under test.
            using (Form1 form = new Form1())
            using (Peer rtu = new Peer(request => Peer.RtuFrame(request[4], request[5], request[6], Peer.Hex(data))))
            {
                form.Show();
                Connect(form, rtu.Port);
                Peer.Find<ComboBox>(form, "comboBox_Cmd").SelectedIndex = item;
                Peer.Find<TextBox>(form, "textBox_Group").Text = "2";
                Peer.Find<TextBox>(form, "textBox_Did").Text = "5";
                Peer.Find<Button>(form, "button_ReadData").PerformClick();

                // Exactly one request must go out, carrying group 2, number 5 and no data.
                Assert.Equal(Peer.RtuFrame(dtype, 2, 5, new byte[0]), rtu.Requests.Single());
                string result = Peer.Find<TextBox>(form, "textBox_Result").Text;
                Assert.StartsWith("组号：2    编号：5", result);
                Assert.Contains(shown, result);
                Assert.Contains(alsoShown, result);
            }
        }

        [Fact]
        public void ReplyOfAnotherTypeOrNoneIsReported()
        {
            // The first request gets a reply of another type (0x04 while item 0 is selected);
            // every later request gets no reply.
            int answered = 0;
            using (Form1 form = new Form1())
            using (Peer rtu = new Peer(request => answered++ == 0 ? Peer.RtuFrame(0x04, 0, 0, new byte[4]) : null))
            {
                form.Show();
                Connect(form, rtu.Port);
                Peer.Find<Button>(form, "button_ReadData").PerformClick();
                Assert.Equal("应答类型不符", Status(form));
                Peer.Find<Button>(form, "button_ReadData").PerformClick();
                Assert.Equal("读取无应答", Status(form));
                // Neither failure writes to the result box.
                Assert.Equal("", Peer.Find<TextBox>(form, "textBox_Result").Text);
            }
        }

        [Fact]
        public void InstrumentWriteSendsTheConfigurationToBroadcast()
        {
            // The responder echoes the 41 configuration bytes that follow the 16-byte prefix
            // (eight header bytes plus the eight-byte head) of the write request.
            using (Form1 form = new Form1())
            using (Peer module = new Peer(request => Instrument(request, request.Skip(16).Take(41).ToArray())))
            {
                form.Show();
                Connect(form, module.Port);
                // With name and address still blank, the click is refused before anything is sent.
                Peer.Find<Button>(form, "button_WriteCfg").PerformClick();
                Assert.Equal("仪表配置有空项，未写入", Status(form));
                Assert.Empty(module.Requests);

                // Only name and address need filling; the other fields keep the control's
                // defaults, which the expected frame contains.
                Peer.Find<TextBox>(form, "textBox_name").Text = "W1";
                Peer.Find<TextBox>(form, "textBox_adr").Text = "0013A20040523001";
                Peer.Find<Button>(form, "button_WriteCfg").PerformClick();

                // TX16 to FFFF; PtlHead xytype 1, code 1, HD_TYPE, 0, 0, NAME_DATA, MDW_CMD, 0;
                // ComCfg chl 1, pl 4, id E205, sleep 60, xytype 1, group 0, number 0, route and RTU address, name.
                byte[] expected = XBee(Peer.Hex("0100FFFF00" + "0101F10000800200" + "0104E205003C010000" +
                    "0013A20040523001" + "0013A20040523001" + "5731" + new string('0', 28)));
                Assert.Equal(expected, module.Requests.Single());
                Assert.Equal("仪表配置已写入，应答地址：0013A200405230AA", Status(form));
            }
        }

        [Fact]
        public void InstrumentReadFillsTheControl()
        {
            // The sleep bytes 01 2C must come out as 300, and the zero padding after the name must
            // be trimmed.
            byte[] record = Peer.Hex("0C030A0B012C010207" + "0013A20040523001" + "0013A20040523001" + "57454C4C39" + new string('0', 22));
            using (Form1 form = new Form1())
            using (Peer module = new Peer(request => Instrument(request, record)))
            {
                form.Show();
                Connect(form, module.Port);
                Peer.Find<Button>(form, "button_ReadCfg").PerformClick();

                // A read request is only the transmit header and the head, with no record.
                Assert.Equal(XBee(Peer.Hex("0100FFFF00" + "0101F10000800100")), module.Requests.Single());
                Assert.Equal("12:0A0B:3:300:0013A20040523001:2:7:WELL9", Peer.Find<UserControl_Cfg>(form, "userControl_Cfg").Text);
            }
        }

        [Fact]
        public void ConfigControlRules()
        {
            using (Form form = new Form())
            {
                UserControl_Cfg cfg = new UserControl_Cfg("0013A20040523001");
                form.Controls.Add(cfg);
                form.Show();

                LinkLabel link = Peer.Find<LinkLabel>(cfg, "linkLabel");
                // LinkLabel has no public way to raise a click, so the protected OnLinkClicked is
                // invoked by reflection; each call toggles panel1.
                MethodInfo click = typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance);
                click.Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                Assert.True(Peer.Find<Panel>(cfg, "panel1").Visible);
                click.Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                Assert.False(Peer.Find<Panel>(cfg, "panel1").Visible);

                // Text stays empty while a field is blank. Once a name is set, it returns the
                // defaults with the constructor's address.
                Assert.Equal("", cfg.Text);
                Peer.Find<TextBox>(cfg, "textBox_name").Text = "W1";
                Assert.Equal("1:E205:4:60:0013A20040523001:0:0:W1", cfg.Text);

                // Text with too few fields clears the boxes rather than filling some of them.
                cfg.Text = "1:E205:4";
                Assert.Equal("", Peer.Find<TextBox>(cfg, "textBox_ybchl").Text);
                Assert.Equal("", Peer.Find<TextBox>(cfg, "textBox_name").Text);
            }
        }
    }
}
