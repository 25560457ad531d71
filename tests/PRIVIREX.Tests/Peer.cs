/*
 * Provides a TCP device on the loopback address for the form tests, plus small helpers for those
 * tests. The constructor starts listening and a background thread accepts one client. It records
 * each chunk it reads under a lock and writes back whatever reply returns. Connect opens the
 * form's side of that connection on the listener's port. The static helpers look up a control by
 * name, turn hex text into bytes and build RTU answer frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Mono's Windows Forms is not thread-safe.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRIVIREX.Tests
{
    /// <summary>
    /// The test's device on 127.0.0.1: each request that arrives is kept, and answered with what
    /// reply gives for it (null: no answer).
    /// </summary>
    class Peer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, which Port reads back after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<byte[]> Requests = new List<byte[]>();

        public Peer(Func<byte[], byte[]> reply)
        {
            listener.Start();
            // The thread is a background thread so it cannot keep the test process alive while
            // blocked in Accept or Read.
            new Thread(() =>
            {
                // Any exception ends the thread without a trace, for example AcceptTcpClient
                // failing once Dispose stops the listener, or the client closing the stream.
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        byte[] buf = new byte[1024];
                        int n;
                        // Each Read result is kept as one request, so the tests depend on a
                        // request arriving in a single read of at most 1024 bytes.
                        while ((n = stream.Read(buf, 0, buf.Length)) > 0)
                        {
                            byte[] request = buf.Take(n).ToArray();
                            lock (Requests)
                                Requests.Add(request);
                            byte[] answer = reply(request);
                            if (answer != null)
                                stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public Comm Connect()
        {
            TcpClient client = new TcpClient("127.0.0.1", Port);
            // With a two-second read timeout, a read on the Comm side fails instead of blocking
            // forever when reply returned null.
            client.GetStream().ReadTimeout = 2000;
            return new Comm(client.GetStream());
        }

        public void Dispose()
        {
            listener.Stop();
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            // Single throws unless exactly one control with that name exists anywhere below root,
            // because the search is recursive.
            return (T)root.Controls.Find(name, true).Single();
        }

        public static byte[] Hex(string text)
        {
            // Each pair of hex digits becomes one byte, so "0A1B" gives 0x0A 0x1B; a trailing odd
            // digit is dropped.
            return Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(2 * i, 2), 16)).ToArray();
        }

        /// <summary>
        /// An RTU answer: 0x01 0x89, head (xytype, code, dtype, dgrop, did, len), data.
        /// </summary>
        public static byte[] RtuFrame(byte dtype, byte dgrop, byte did, byte[] data)
        {
            // The length is a single byte, so only data of up to 255 bytes is described correctly.
            // For example, RtuFrame(0x20, 0, 0, empty) gives 01 89 01 01 20 00 00 00.
            return new byte[] { 0x01, 0x89, 1, 1, dtype, dgrop, did, (byte)data.Length }.Concat(data).ToArray();
        }
    }
}
