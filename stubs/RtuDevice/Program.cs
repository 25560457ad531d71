// Stand-in for the devices that PRIVIREX talks to: an oil-well RTU (0x01 0x89 command frames)
// and, behind a Zigbee module (XBee 802.15.4 API frames), one wireless instrument. It listens on
// 127.0.0.1; socat turns it into a serial device for the serial link. Not a real RTU: it only
// stores and returns records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

class RtuDevice
{
    // Task's write codes; each stores under its read code, one less.
    static readonly byte[] WriteCodes = { 0x07, 0x21, 0x23, 0x25, 0x31, 0x41 };
    static readonly byte[] Address64 = { 0x00, 0x13, 0xA2, 0x00, 0x40, 0x52, 0x30, 0x01 };
    static readonly Dictionary<string, byte[]> records = new Dictionary<string, byte[]>();
    static byte[] instrument = new byte[41];

    static void Main(string[] args)
    {
        if (args.Length > 1)
            foreach (string line in File.ReadAllLines(args[1]))
            {
                string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length >= 3 && !f[0].StartsWith("#"))
                    records[Key(Convert.ToByte(f[0], 16), Convert.ToByte(f[1], 16), Convert.ToByte(f[2], 16))] =
                        Hex(string.Concat(f.Skip(3)));
            }

        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("RtuDevice listening on 127.0.0.1:" + args[0]);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        NetworkStream stream = client.GetStream();
        byte[] buf = new byte[1024];
        int n;
        while ((n = stream.Read(buf, 0, buf.Length)) > 0)
        {
            byte[] answer;
            lock (records)
                answer = buf[0] == 0x7E ? Zigbee(buf.Take(n).ToArray()) : Rtu(buf.Take(n).ToArray());
            if (answer != null)
                stream.Write(answer, 0, answer.Length);
        }
        client.Close();
    }

    // 0x01 0x89, then xytype, code, dtype, dgrop, did, len and len data bytes.
    static byte[] Rtu(byte[] req)
    {
        if (req.Length < 8 || req[0] != 0x01 || req[1] != 0x89 || req.Length < 8 + req[7])
            return null;
        byte dtype = req[4];
        byte[] data = new byte[0];
        if (WriteCodes.Contains(dtype))
            records[Key((byte)(dtype - 1), req[5], req[6])] = req.Skip(8).Take(req[7]).ToArray();
        else if (records.ContainsKey(Key(dtype, req[5], req[6])))
            data = records[Key(dtype, req[5], req[6])];
        byte[] answer = new byte[8 + data.Length];
        Array.Copy(req, answer, 7);
        answer[7] = (byte)data.Length;
        data.CopyTo(answer, 8);
        return answer;
    }

    // 0x7E, length, API id (0x01 TX16 / 0x00 TX64), frame id, address, options, data, checksum.
    static byte[] Zigbee(byte[] req)
    {
        if (req.Length < 4)
            return null;
        int len = (req[1] << 8) + req[2];
        if (req.Length < len + 4 || (byte)(req.Skip(3).Take(len + 1).Sum(b => b)) != 0xFF)
            return null;
        int addressLength = req[3] == 0x01 ? 2 : 8;
        byte[] payload = req.Skip(6 + addressLength).Take(len - 3 - addressLength).ToArray();
        if (payload.Length < 8 || (payload[6] != 1 && payload[6] != 2))
            return null;
        if (payload[6] == 2)
            instrument = payload.Skip(8).ToArray();

        // PtlHead of the request with the instrument's type and NAME_DATA, then the record.
        byte[] head = payload.Take(8).ToArray();
        head[2] = 0x01;
        head[5] = 128;
        byte[] body = new byte[] { 0x80 }.Concat(Address64).Concat(new byte[] { 0x28, 0x00 })
            .Concat(head).Concat(instrument).ToArray();
        byte[] answer = new byte[] { 0x7E, (byte)(body.Length >> 8), (byte)body.Length }.Concat(body)
            .Concat(new[] { (byte)(0xFF - (byte)body.Sum(b => b)) }).ToArray();
        return answer;
    }

    static string Key(byte dtype, byte dgrop, byte did)
    {
        return dtype + "/" + dgrop + "/" + did;
    }

    static byte[] Hex(string text)
    {
        return Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(2 * i, 2), 16)).ToArray();
    }
}
