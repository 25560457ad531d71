/*
 * Tests for a Comm over a serial line and for ZbTask.zb_rx splitting a received frame. The serial
 * test runs over a linked pseudo-terminal pair, so the test holds the far end and can read what
 * was sent and write a reply. It checks that a request arrives unchanged, that a reply comes back
 * whole with its length, and that a silent line gives 0 and null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Xunit;

namespace PRIVIREX.Tests
{
    public class CommTests
    {
        // The test command preloads stubs/bin/ptyshim.so, which lets SerialPort.Open set a pty's modem lines.
        [Fact]
        public void CommCarriesFramesOverASerialLine()
        {
            // A unique temp directory holds the two pty links, so separate runs do not clash; the
            // finally block removes it.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string programSide = Path.Combine(dir, "program"), deviceSide = Path.Combine(dir, "device");
            Process socat = Process.Start("socat", "pty,link=" + programSide + ",raw,echo=0 pty,link=" + deviceSide + ",raw,echo=0");
            try
            {
                // socat creates the links asynchronously, so the test waits up to 50 × 100 ms
                // before opening them.
                for (int i = 0; i < 50 && !(File.Exists(programSide) && File.Exists(deviceSide)); i++)
                    Thread.Sleep(100);
                // The 500 ms timeout on the program side keeps the final empty receive short.
                using (SerialPort program = new SerialPort(programSide, 9600) { ReadTimeout = 500 })
                using (SerialPort device = new SerialPort(deviceSide, 9600) { ReadTimeout = 2000 })
                {
                    program.Open();
                    device.Open();
                    Comm comm = new Comm(program);

                    byte[] request = Peer.RtuFrame(0x20, 0, 0, new byte[0]), received = new byte[request.Length];
                    Assert.Equal(1, comm.send(request, request.Length));
                    // A serial Read may return fewer bytes than asked for, so the device side
                    // loops until the whole request is in.
                    for (int n = 0; n < received.Length; )
                        n += device.Read(received, n, received.Length - n);
                    Assert.Equal(request, received);

                    byte[] answer = Peer.RtuFrame(0x20, 0, 0, Enumerable.Range(0, 88).Select(i => (byte)i).ToArray()), data;
                    device.Write(answer, 0, answer.Length);
                    Assert.Equal(answer.Length, comm.receive(out data));
                    Assert.Equal(answer, data);

                    // Nothing is pending now, so the receive times out and must report 0 and null.
                    Assert.Equal(0, comm.receive(out data));
                    Assert.Null(data);
                }
            }
            finally
            {
                socat.Kill();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ZbRxSplitsAFrameAndRefusesABadOne()
        {
            ZbTask zb = new ZbTask();
            byte[] final_adr, data, send_adr;
            // RX16 from 0x1234, RSSI 0x28, options 0, RF data 01..05, checksum; then two more bytes.
            byte[] buf = Peer.Hex("7E000A81123428000102030405" + "01" + "AABB");

            // The frame declares 10 body bytes that sum to 0xFE, so 0xFF - 0xFE = 0x01 is the only
            // valid checksum. buf is passed by ref and afterwards holds only the trailing AA BB.
            Assert.Equal(0x81, zb.zb_rx(ref buf, out final_adr, out data, out send_adr));
            Assert.Equal(new byte[] { 0x12, 0x34 }, send_adr);
            Assert.Equal(send_adr, final_adr);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, data);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, buf);

            buf = Peer.Hex("7E000A81123428000102030405" + "02");
            // The same frame with checksum 02 yields 0 and null outputs.
            Assert.Equal(0, zb.zb_rx(ref buf, out final_adr, out data, out send_adr));
            Assert.Null(data);
            Assert.Null(send_adr);

            buf = Peer.Hex("7E000A811234280001");
            // A frame cut short before its declared length also yields 0.
            Assert.Equal(0, zb.zb_rx(ref buf, out final_adr, out data, out send_adr));
        }
    }
}
