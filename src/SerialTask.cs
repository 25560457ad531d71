/*
 * Serial-port send and receive that turn exceptions into zero results, plus a MODBUS CRC16 over a
 * byte range; the methods share no state.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace PRIVIREX
{
    class SerialTask
    {
        /// <summary>
        /// 串口发送，成功返回1，串口出错返回0
        /// </summary>
        public int sp_tx_send(SerialPort sp, byte[] data, int len)
        {
            try
            {
                sp.Write(data, 0, len);
                return 1;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// 串口接收：最多等待ReadTimeout，收到数据后读到线路静默为止；无数据返回0，data为null
        /// </summary>
        public int sp_rx_receive(SerialPort sp, out byte[] data)
        {
            // Replies longer than 1024 bytes are cut off, because the loop stops once the buffer
            // is full.
            byte[] buf = new byte[1024];
            int len;

            try
            {
                // The first Read blocks until data arrives or ReadTimeout expires; after that, a
                // 50 ms pause with nothing pending ends the reply.
                len = sp.Read(buf, 0, buf.Length);
                while (len < buf.Length)
                {
                    Thread.Sleep(50);
                    if (sp.BytesToRead == 0)
                        break;
                    len += sp.Read(buf, len, buf.Length - len);
                }
            }
            catch
            {
                // A timeout or port error, even after some bytes have arrived, discards everything
                // and reports no data.
                len = 0;
            }

            if (len == 0)
            {
                data = null;
                return 0;
            }
            data = new byte[len];
            Array.Copy(buf, data, len);
            return len;
        }
        /// <summary>
        /// CRC16 (MODBUS)：初值0xFFFF，多项式0xA001
        /// </summary>
        public ushort CRC16(byte[] buf, ushort len)
        {
            // The standard check value holds: the nine ASCII digits 1 to 9 give 0x4B37.
            ushort crc = 0xFFFF;

            // len is a ushort, so at most 65535 bytes are covered, and it must not exceed
            // buf.Length.
            for (int i = 0; i < len; i++)
            {
                crc ^= buf[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc = (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
