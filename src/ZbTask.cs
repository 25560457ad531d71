/*
 * Builds and parses byte frames that start with 0x7E, carry a two-byte big-endian length, a
 * frame-type byte, an address and a payload, and end with a checksum. On the send path, SendAck
 * puts the first two command bytes into a PtlHead header, appends the remaining bytes, and passes
 * the result to BuildTxFrame for framing. On the receive path, revresData calls zb_rx to cut out
 * the first complete frame and then takes the leading device-type byte off the payload; recvData
 * reads the command from what is left. The class holds no fields, so every method works only on
 * its arguments and the constants, and hex-ASCII helpers convert between bytes and text.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace PRIVIREX
{ 
  partial class ZbTask
    {
        /// <summary>
        /// BuildTxFrame writes one of the two TX codes at index 3 of a frame. zb_rx unpacks only
        /// the two RX codes, which are the TX codes with the high bit set.
        /// </summary>
        public const int ZB_DATA_TX64 = 0x00;
        public const int ZB_DATA_RX64 = 0x80;
        public const int ZB_DATA_TX16 = 0x01;
        public const int ZB_DATA_RX16 = 0x81;

        public const int ZbNetStatusRx = 0x8a;
        public const int ZbTxStatusRx = 0x89;

        public const int ZbAtCommandTx = 0x08;
        public const int ZbAtCommandRx = 0x88;


        public const int ANKONG = 0x01;
        public const int YT_TYPE = 0x01;
        public const int PR_TYPE = 0x02;
        public const int TE_TYPE = 0x03;
        public const int MD_TYPE = 0x04;
        public const int WY_TYPE = 0x05;
        public const int ZH_TYPE = 0x06;
        public const int RTU_TYPE = 0xF0;
        /// <summary>
        /// SendAck writes HD_TYPE as the mtype of every header it builds.
        /// </summary>
        public const int HD_TYPE = 0xF1;
        /// <summary>
        /// SendAck always sets dtype to NAME_DATA. recvData accepts either of these two values at
        /// index 4 and returns -1 for anything else.
        /// </summary>
        public const int NAME_DATA = 128;   //数据类型
        public const int TEST_DATA = 129;   //数据类型

        public const int CNT_CMD = (0x00);  // 连接
        public const int MDR_CMD = (0x01);  // 读  
        public const int MDW_CMD = (0x02);  // 写   
        public const int QUIT_CMD = (0xff); // 断开连接



        //数据封装
        public ushort BuildTxFrame(byte[] zbadr, byte zbadr_type, byte[] cmd_buf, ushort len, out byte[] tx_buf)
        {
            ushort j, usLen, adr_len;
            // Any nonzero zbadr_type selects the 64-bit layout. zbadr must hold at least adr_len
            // bytes.
            if (0 == zbadr_type)
            {
                // A 16-bit destination address takes 2 bytes and frame type 0x01, a 64-bit one
                // takes 8 bytes and frame type 0. The size is the payload plus 5 + adr_len bytes
                // plus start, two length bytes and checksum.
                tx_buf = new byte[len + 9];
                tx_buf[3] = ZB_DATA_TX16;
                adr_len = 2;
            }
            else
            {
                tx_buf = new byte[len + 15];
                tx_buf[3] = ZB_DATA_TX64;
                adr_len = 8;
            }
            tx_buf[0] = 0x7E;//起始符

            //2-3，长度
            usLen = (ushort)(len + 3 + adr_len);
            tx_buf[1] = (byte)(usLen >> 8);
            tx_buf[2] = (byte)usLen;
            tx_buf[4] = 0; //目的类型

            for (j = 0; j < adr_len; j++)
                tx_buf[j + 5] = zbadr[j];//目的地址

            tx_buf[5 + adr_len] = 0;//协议类型

            for (j = 0; j < len; j++)
                tx_buf[j + 6 + adr_len] = cmd_buf[j];//数据

            // The checksum covers only the counted span, indices 3 to usLen + 2, and is stored
            // last in tx_buf at index usLen + 3.
            byte[] send_data_buf = new byte[usLen];
            for (int i = 0; i < send_data_buf.Length; i++)
            {
                send_data_buf[i] = tx_buf[i + 3];
            }

            tx_buf[usLen + 3] = Checksum(send_data_buf, usLen);//校验和
            // The returned size equals tx_buf.Length for both address types.
            return (ushort)(usLen + 4);

        }

        //校验和计算
        public byte Checksum(Byte[] buf, ushort len)
        {
            ushort j;
            Byte sum = 0;

            // The byte sum wraps modulo 256. Bytes 0x01 and 0x02 give 0xFF - 0x03 = 0xFC, so the
            // span plus its checksum always sums to 0xFF.
            for (j = 0; j < len; j++)
                sum += buf[j];

            sum = (byte)(0xff - sum);
            return sum;
        }

        //封装数据
        public unsafe int SendAck(byte[] zbadr, byte[] buf, byte xytype, byte zbadr_type, out byte[] zbus_tx_buf)
        {
            byte[] ptl;

            // The first two bytes of buf become the header's cmd and rrr fields and the rest
            // follows the header, so ptl is the header size plus buf.Length - 2. buf is read at
            // index 1, so it needs at least two bytes.
            if (buf != null && buf.Length > 0)
                ptl = new Byte[buf.Length + sizeof(PtlHead) - 2];
            else
            {
                zbus_tx_buf = null;
                return -1;
            }

            // Pinning ptl lets the header struct be written straight into its first
            // sizeof(PtlHead) bytes before the payload is copied in behind them.
            fixed (byte* fixbuf = ptl)
            {
                //类型转换至结构体
                PtlHead* s_ptlhead = (PtlHead*)fixbuf;

                s_ptlhead->xytype = xytype;
                s_ptlhead->code = 0x01;
                s_ptlhead->mtype = HD_TYPE;
                s_ptlhead->grpnum = 0;
                s_ptlhead->bnum = 0;
                s_ptlhead->dtype = NAME_DATA;
                s_ptlhead->cmd = buf[0];
                s_ptlhead->rrr = buf[1];
            }

            Array.Copy(buf, 2, ptl, sizeof(PtlHead), (buf.Length - 2));

            BuildTxFrame(zbadr, zbadr_type, ptl, (ushort)ptl.Length, out zbus_tx_buf);

            return zbus_tx_buf.Length;
        }
        //数据解析：取出zb_rx_buf中第一个完整的帧，zb_rx_buf留下其后的字节；无完整帧或校验错返回0
        public byte zb_rx(ref byte[] zb_rx_buf, out byte[] final_adr, out byte[] data, out byte[] send_adr)
        {
            ushort usLen, adr_len;

            final_adr = null;
            data = null;
            send_adr = null;

            // Bytes before the first 0x7E are skipped, and they are dropped together with the
            // frame once a complete frame is found.
            int start = Array.IndexOf(zb_rx_buf, (byte)0x7E);
            if (start < 0 || zb_rx_buf.Length < start + 3)
                return 0;

            usLen = (ushort)((zb_rx_buf[start + 1] << 8) + zb_rx_buf[start + 2]);
            // An incomplete frame returns 0 and leaves zb_rx_buf untouched.
            if (zb_rx_buf.Length < start + usLen + 4)
                return 0;

            // The counted span runs from the frame type to the byte before the checksum.
            byte[] frame = new byte[usLen];
            Array.Copy(zb_rx_buf, start + 3, frame, 0, usLen);
            byte sum = zb_rx_buf[start + usLen + 3];

            // The frame is removed before the checksum test, so a frame with a bad checksum is
            // still consumed even though 0 is returned.
            byte[] rest = new byte[zb_rx_buf.Length - start - usLen - 4];
            Array.Copy(zb_rx_buf, start + usLen + 4, rest, 0, rest.Length);
            zb_rx_buf = rest;

            if (Checksum(frame, usLen) != sum)
                return 0;

            // Any other frame type is returned as its type byte, with all three outputs left null.
            if (frame[0] == ZB_DATA_RX64)
                adr_len = 8;
            else if (frame[0] == ZB_DATA_RX16)
                adr_len = 2;
            else
                return frame[0];

            // 源地址，RSSI，选项，数据
            send_adr = new byte[adr_len];
            Array.Copy(frame, 1, send_adr, 0, adr_len);
            final_adr = (byte[])send_adr.Clone();

            // The payload length subtracts the type byte, the address, the RSSI byte and the
            // option byte. For RX16 with usLen 8 that leaves 3 bytes starting at index 5.
            data = new byte[usLen - adr_len - 3];
            Array.Copy(frame, adr_len + 3, data, 0, data.Length);

            return frame[0];
        }
        //收发最终接口
        public byte revresData(byte[] zb_rx_buf, out byte[] send_adr_buf, out byte[] final_adr_buf, out byte[] zb_rcmd_buf)
        {
            byte[] data;
            byte[] send_adr;
            byte[] final_adr;
            byte devType = 0;

            send_adr_buf = null;
            final_adr_buf = null;
            zb_rcmd_buf = null;

            // zb_rx replaces only this method's parameter with the trimmed buffer, so the caller's
            // array stays as it was and one frame is read per call.
            byte mode = this.zb_rx(ref zb_rx_buf, out final_adr, out data, out send_adr);

            // Only RX64 and RX16 frames are unpacked. Any other mode returns device type 0
            // with all outputs null.
            if (ZB_DATA_RX16 == mode || ZB_DATA_RX64 == mode)
            {
                // The first payload byte is returned as the device type, and the remaining bytes,
                // the form recvData parses, go to zb_rcmd_buf.
                devType = data[0];

                send_adr_buf = (byte[])send_adr.Clone();
                // zb_rx does produce a final address, but final_adr_buf is always returned null.
                final_adr_buf = null;

                zb_rcmd_buf = new byte[data.Length - 1];
                Array.Copy(data, 1, zb_rcmd_buf, 0, zb_rcmd_buf.Length);
            }

            return devType;

        }

        public int recvData(byte[] data, out byte[] final_data)
        {
            final_data = null;
            // Requiring more than five bytes makes indices 4 and 5 readable: index 4 holds the
            // data type and index 5 the command.
            if (data.Length <= 5)
                return -1;

            int cmdL;
            //帧类型
            if (data[4] == NAME_DATA || data[4] == TEST_DATA)
            {
                cmdL = data[5];

                // Only the read and write commands carry data from index 7 on; a frame too short for
                // it gives -1. Other commands are still returned, but final_data stays null.
                if ((MDR_CMD == cmdL) || (MDW_CMD == cmdL))
                {
                    if (data.Length < 7)
                        return -1;
                    // A seven-byte input gives an empty final_data, while a six-byte one returns
                    // -1.
                    final_data = new byte[data.Length - 7];
                    Array.Copy(data, 7, final_data, 0, final_data.Length);
                }
            }
            else
                return -1;             

            return cmdL;
        }

        //16位ASCII转换8位ASCII
        public ushort sx2toi_buf(byte[] str_c, ref byte[] str_d)
        {
            int i = 0, count, j;
            byte[] buf = new byte[4];

            count = str_c.Length;

            // str_d is reassigned only for empty input; otherwise it must already hold at least
            // (count + 1) / 2 bytes.
            if (count == 0)
            {
                str_d = new byte[0];
                return 0;
            }

            i = 0;
            j = 0;

            // An odd count is padded with a leading '0', so the first character becomes a low
            // nibble. "ABC" gives 0x0A then 0xBC and returns 2, while "1F2E" gives 0x1F and 0x2E.
            if (count % 2 != 0)
            {
                buf[0] = 0x30;
            }
            else
            {
                buf[0] = str_c[i];
                i++;
                count--;
            }
            buf[1] = str_c[i];
            i++;
            count--;

            str_d[j] = HexPairToByte(buf);
            j++;

            while (count > 0)
            {
                buf[0] = str_c[i];
                buf[1] = str_c[i + 1];

                str_d[j] = HexPairToByte(buf);
                count -= 2;
                j++;
                i += 2;
            }

            return (ushort)j;
        }
        //16位ASCII--------------->8位ASCII
        public byte HexPairToByte(byte[] str)
        {
            byte value = 0;
            // Upper- and lowercase hex digits are accepted, and any other character adds 0 for its
            // nibble. "7f" gives 0x7F and "G1" gives 0x01.
            if (str[0] >= 0x30 & str[0] <= 0x39) value = (byte)((str[0] - 0x30) << 4);
            else if (str[0] >= 0x41 & str[0] <= 0x46) value = (byte)((str[0] - 0x41 + 10) << 4);
            else if (str[0] >= 0x61 & str[0] <= 0x66) value = (byte)((str[0] - 0x61 + 10) << 4);

            if (str[1] >= 0x30 & str[1] <= 0x39) value = (byte)(value + str[1] - 0x30);
            else if (str[1] >= 0x41 & str[1] <= 0x46) value = (byte)(value + str[1] - 0x41 + 10);
            else if (str[1] >= 0x61 & str[1] <= 0x66) value = (byte)(value + str[1] - 0x61 + 10);
            return value;
        }

        public void ByteToHexPair(byte data, out byte[] str)
        {
            str = new byte[2];

            // Digits above 9 come out as uppercase letters, so 0xA5 gives 'A' and '5'.
            byte high = (byte)((data & 0xf0) >> 4);
            byte low = (byte)(data & 0x0f);

            if (high > 9) str[0] = (byte)(0x41 + high - 10);
            else str[0] = (byte)(0x30 + high);

            if (low > 9) str[1] = (byte)(0x41 + low - 10);
            else str[1] = (byte)(0x30 + low);
        }

        public void hex_asc(byte[] hex_buf, out byte[] asc_buf, int num)
        {
            ushort j;
            byte[] buf;
            // Each of the first num bytes of hex_buf becomes two ASCII hex characters, so hex_buf
            // needs at least num bytes.
            asc_buf = new byte[num * 2];
            for (j = 0; j < num; j++)
            {
                ByteToHexPair(hex_buf[j], out buf);
                asc_buf[j * 2] = buf[0];
                asc_buf[j * 2 + 1] = buf[1];
            }
        }
        
        public bool arrayCompare(byte[] a, byte[] b)
        {
            bool flag = false;

            if ((a == null) || (b == null))
                flag = false;
            else if (a.Length != b.Length)
                flag = false;
            else
            {
                // flag starts false and is set only inside the loop, so two empty arrays compare
                // as not equal. The first mismatch stops the loop with false.
                for (int i = 0; i < a.Length; i++)
                {
                    if ((a[i] == b[i]))
                        flag = true;
                    else
                    {
                        flag = false;
                        break;
                    }
                }
            }
            return flag;
        }
    }
}
