/*
 * Drives the RTUPara form against a Peer that plays the RTU, by setting text boxes, clicking
 * buttons and checking the form's fields, title and the bytes the device received. Rtu answers a
 * read request with Record and acknowledges any other request with an empty frame. The tests cover
 * computing an id and channel from a name, filling the fields from a read, and writing an edited
 * record with a fresh CRC. They also check that a field that does not convert stops the write.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace PRIVIREX.Tests
{
    public class RTUParaTests
    {
        // RtuPara: name WELL-01, Reserved 3, KeyEnabled 1, well type 3, channel 15, power 4, id 4B37,
        // stations 1 and 2 at 9600 and 19200, MAC 00 1A 2B 3C 4D 5E, 192.168.1.20:5000,
        // mask 255.255.255.0, gateway 192.168.1.1, key KEY-2026.
        const string Record = "0000030057454C4C2D303100000000000000000000000000010180250203004B0F04374B001A2B3C4D5E" +
            "C0A801148813FFFFFF00C0A801014B45592D32303236000000000000000000000000000000000000000000000000";

        /// <summary>
        /// request[4] is the dtype byte of an RtuFrame. 0x20 is answered with Record, and any other
        /// dtype, such as the 0x21 write, gets an empty frame echoing that dtype.
        /// </summary>
        static byte[] Rtu(byte[] request)
        {
            return request[4] == 0x20 ? Peer.RtuFrame(0x20, 0, 0, Peer.Hex(Record)) : Peer.RtuFrame(request[4], 0, 0, new byte[0]);
        }

        static string Box(Form form, string name)
        {
            return Peer.Find<Control>(form, name).Text;
        }

        [Fact]
        public void ComputeGivesCrc16IdAndChannel()
        {
            // Pins CRC16 to its result for ASCII "123456789" over all 9 bytes before the form's
            // compute is checked.
            Assert.Equal(0x4B37, new SerialTask().CRC16(Encoding.ASCII.GetBytes("123456789"), 9));
            // A null Comm is enough here because compute does not talk to the device.
            using (RTUPara form = new RTUPara(null))
            {
                form.Show();
                // Each triple holds a name, the expected id text and the expected channel text.
                foreach (var site in new[] { new[] { "Site7", "C97", "18" }, new[] { "A", "707F", "26" } })
                {
                    Peer.Find<TextBox>(form, "textBox_Name").Text = site[0];
                    Peer.Find<Button>(form, "button_compute").PerformClick();
                    Assert.Equal(site[1], Box(form, "textBox_rtuid"));
                    Assert.Equal(site[2], Box(form, "textBox_rtuchl"));
                }
            }
        }

        [Fact]
        public void ReadFillsEveryField()
        {
            using (Peer rtu = new Peer(Rtu))
            using (RTUPara form = new RTUPara(rtu.Connect()))
            {
                form.Show();
                Peer.Find<Button>(form, "button_Read").PerformClick();

                // A read sends exactly one request: a 0x20 frame with no data.
                Assert.Equal(Peer.RtuFrame(0x20, 0, 0, new byte[0]), rtu.Requests.Single());
                string[] names = { "textBox_Name", "yj_type", "textBox_rtuchl", "textBox_rtupl", "textBox_rtuid",
                    "textBox_Station0", "textBox_Baud0", "textBox_Station1", "textBox_Baud1",
                    "textBox_Mac1", "textBox_Mac2", "textBox_Mac3", "textBox_Mac4", "textBox_Mac5", "textBox_Mac6",
                    "ipbox1", "ipbox2", "ipbox3", "ipbox4", "textBox_Port",
                    "maskbox1", "maskbox2", "maskbox3", "maskbox4", "gatebox1", "gatebox2", "gatebox3", "gatebox4", "textBox_zbkey" };
                // Well type 3 is shown as its text label rather than as the number.
                string[] values = { "WELL-01", "电泵井(无变频,无加热)", "15", "4", "4B37", "1", "9600", "2", "19200",
                    "00", "1A", "2B", "3C", "4D", "5E", "192", "168", "1", "20", "5000",
                    "255", "255", "255", "0", "192", "168", "1", "1", "KEY-2026" };
                Assert.Equal(values, names.Select(n => Box(form, n)).ToArray());
                Assert.Contains("读参数成功", form.Text);
            }
        }

        [Fact]
        public void WriteSendsTypedFieldsOverTheReadRecord()
        {
            using (Peer rtu = new Peer(Rtu))
            using (RTUPara form = new RTUPara(rtu.Connect()))
            {
                form.Show();
                Peer.Find<Button>(form, "button_Read").PerformClick();
                Peer.Find<TextBox>(form, "textBox_Name").Text = "NEW";
                Peer.Find<TextBox>(form, "textBox_Baud0").Text = "4800";
                Peer.Find<TextBox>(form, "textBox_Mac1").Text = "ab";
                Peer.Find<TextBox>(form, "textBox_rtuid").Text = "C97";
                Peer.Find<Button>(form, "button_Write").PerformClick();

                byte[] expected = Peer.Hex(Record);
                // "NEW" plus four NULs fills seven bytes from offset 4, so the rest of the old
                // name is cleared.
                Array.Copy(Encoding.ASCII.GetBytes("NEW\0\0\0\0"), 0, expected, 4, 7);
                Array.Copy(BitConverter.GetBytes((ushort)4800), 0, expected, 26, 2);
                Array.Copy(BitConverter.GetBytes((ushort)0xC97), 0, expected, 34, 2);
                // The MAC box text "ab" is parsed as hex, giving 0xAB at offset 36.
                expected[36] = 0xAB;
                // The CRC covers the 86 bytes after the first two and is stored little-endian at
                // offset 0. The write therefore expects Record with only the edited fields and the
                // CRC changed.
                ushort crc = new SerialTask().CRC16(expected.Skip(2).ToArray(), 86);
                Array.Copy(BitConverter.GetBytes(crc), 0, expected, 0, 2);

                // Two requests: the read, then the write.
                Assert.Equal(2, rtu.Requests.Count);
                Assert.Equal(Peer.RtuFrame(0x21, 0, 0, expected), rtu.Requests[1]);
                Assert.Contains("写参数成功", form.Text);
            }
        }

        [Fact]
        public void FieldThatDoesNotConvertStopsTheWrite()
        {
            using (Peer rtu = new Peer(Rtu))
            using (RTUPara form = new RTUPara(rtu.Connect()))
            {
                form.Show();
                Peer.Find<Button>(form, "button_Read").PerformClick();
                Peer.Find<TextBox>(form, "textBox_Baud1").Text = "96a0";
                Peer.Find<Button>(form, "button_Write").PerformClick();

                // Only the read reached the device, because "96a0" does not convert, so the write
                // stops before sending anything.
                Assert.Single(rtu.Requests);
                Assert.Contains("写参数失败", form.Text);
            }
        }
    }
}
