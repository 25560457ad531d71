/*
 * Builds and parses the command frames exchanged with the RTU. Going out, sendData puts a
 * PcCmdHead carrying the task type, group and id in front of the payload, and addComHead prefixes
 * 0x01 and COMCMD. Comm.request sends that and passes the reply through removeComHead. The bytes
 * that remain start with the same header, so each parser first compares dtype with the command
 * codes it accepts and returns 0 on a mismatch; this lets a caller try the parsers in turn on one
 * reply. Helpers convert between hex bytes and ASCII digits, pair bytes into little-endian
 * ushorts, and frame wireless AT commands with an additive checksum.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace PRIVIREX
{
    class Task
    {
        public const byte YJ_YLJ = 0;
        public const byte YJ_ZCJ = 1;
        public const byte YJ_ZZJ = 2;
        public const byte YJ_DBJ1 = 3;
        public const byte YJ_DBJ2 = 4;
        public const byte YJ_DBJ3 = 5;
        public const byte YJ_PSJ = 6;

        public const int MAX_IOM_CONFIG = 64;

        /// <summary>
        /// These are the values sendData writes to the dtype field of PcCmdHead and the parsers
        /// compare against it. normalPara accepts only MD_MNL_RCMD, normalInfo only MD_PARA_RCMD
        /// and normalbj only YB_Z_RCMD.
        /// </summary>
        public const int RPC_ST_RCMD = 0x01;

        public const int RPC_PARA_RCMD = 0x02;

        public const int MD_MNL_RCMD = 0x03;

        public const int MD_PARA_RCMD = 0x04;

        public const int YB_Z_RCMD = 0x05;

        public const int YB_BJ_RCMD = 0x06;

        public const int YB_BJ_WCMD = 0x07;

        public const int RPC_GTU_RCMD = 0x10;

        public const int RPCCOM_PARA_RCMD = 0x20;
        public const int RPCCOM_PARA_WCMD = 0x21;

        public const int RPCCTL_PARA_RCMD = 0x22;
        public const int RPCCTL_PARA_WCMD = 0x23;
               
        public const int RPCEW_PARA_RCMD = 0x24;
        public const int RPCEW_PARA_WCMD = 0x25;

        /// <summary>
        /// These are declared as byte so they can be passed straight as the dtype argument of
        /// sendData. iomRdInfo accepts a reply carrying either the CAN or the RS485 read code.
        /// </summary>
        public const byte CAN_IOM_RCMD = 0x30;
        public const byte CAN_IOM_WCMD = 0x31;
        public const byte CAN_IOM_SAVE = 0x32;
        public const byte RS485_IOM_RCMD = 0x40;
        public const byte RS485_IOM_WCMD = 0x41;
        public const byte RS485_IOM_SAVE = 0x42;

        public const int PC_ACT_CMD = 0x80;
        public const int PC_ACT_ON = 0x01;
        public const int PC_ACT_OFF = 0x02;
        public const int PC_ACT_GTU = 0x03;
        public const int PC_ACT_YB = 0x10;

        public const int MD_RST_CMD = 0xff;

        public const int ANKONG = 1;

        public const int TC = 1;

        public const int OUT = 2;
        public const int YT_TYPE = 0x01;

        public const int PR_TYPE = 0x02;

        public const int TE_TYPE = 0x03;

        public const int MD_TYPE = 0x04;

        public const int WY_TYPE = 0x05;

        public const int ZH_TYPE = 0x06;

        public const int RTU_TYPE = 0xf0;

        public const int HD_TYPE = 0xf1;

        public const int PC_TYPE = 0xf2;

        public const int MNL_TYPE = 0x1;

        public const int MIF_TYPE = 0x2;

        /// <summary>
        /// zb_tx_AT writes ZB_AT_TX as the frame type byte, right after the start byte and the two
        /// length bytes.
        /// </summary>
        public const int ZB_AT_TX = 0x08;
        public const int ZB_AT_RX = 0x88;

        /// <summary>
        /// gongTuData compares these with the low byte of the sixth word of group 0; it shows the
        /// high byte of that word as the algorithm.
        /// </summary>
        public const int GTUSJ = 0x00;  // 功图数据

        public const int YSSJ = 0x01;   // 原始数据

        public const int FZSJ = 0x10;   // 仿真数据

        // 通过NET 或者 PL2303转RS485时的通讯转换
        public const int COMCMD = 0x89;
        // modus communication
        public const int READ_COIL= 0x01;
        public const int READ_STATUS = 0X02;
        public const int READ_INPUT = 0X04;
        public const int READ_HOLD = 0X03;
        public const int WRITE_COIL = 0x0f;
        public const int WRITE_HOLD = 0X10;
        /// <summary>
        /// 下发任务的通用接口，针对驱油实验用的RTU，其他用驱油实验机设计的RTU也
        /// 可以通用。
        /// 
        /// 这个接口完成了简单的通讯协议转换。
        /// </summary>
        /// <param name="data">下发参数的数组，参数的数据格式按照TTU扩展模块中下发格式</param>
        /// <param name="dtype">任务类型</param>
        /// <param name="did">句柄1</param>
        /// <param name="sendArray">转换好的下发命令</param>
        /// <returns></returns>
        public unsafe int sendData(byte[] data, byte dtype, byte dgrop, byte did, out byte[] sendArray)
        {
            int len;


            // A null payload still yields a header-only frame of six bytes with a length field of
            // 0. Otherwise the array is six header bytes plus the payload, so four data bytes give
            // ten.
            if (data == null)
            {
                sendArray = new byte[6];
                len = 0;
            }
            else
            {
                len = data.Length;
                sendArray = new byte[6 + len];
            }

            // The header is written through a pointer cast over the pinned array, so the PcCmdHead
            // field layout decides which of the first six bytes each value lands in. xytype is
            // always ANKONG and code is always 1.
            fixed (byte* tmp = sendArray)
            {
                PcCmdHead* tmpHead = (PcCmdHead*)(tmp);
                tmpHead->xytype = ANKONG;
                tmpHead->code = 1;
                tmpHead->dtype = dtype;
                tmpHead->dgrop = dgrop;
                tmpHead->did = did;
                // Only the low byte of the payload length is stored, so it equals data.Length only
                // for payloads of up to 255 bytes.
                tmpHead->len = (byte)len;
            }

            // The payload starts at offset 6, the fixed header room reserved when the array was
            // sized above.
            for (int i = 0; i < len; i++)
                sendArray[6 + i] = data[i];


            // Returns the full frame length, header included.
            return sendArray.Length;
        }
        /// <summary>
        /// 解析所有的普通参数（井参数，AD校准系数参数）
        /// </summary>
        /// <param name="recvArray"></param>
        /// <param name="dgrop"></param>
        /// <param name="did"></param>
        /// <param name="adr"></param>
        /// <param name="nmlData"></param>
        /// <returns></returns>
        public unsafe int normalPara(byte[] recvArray, out byte dgrop, out byte did, out string adr, out MdNmlData nmlData)
        {
            byte[] a = new byte[2], b;
            nmlData = new MdNmlData();

            // Pinning the array lets its first bytes be read in place as a PcCmdHead.
            fixed (byte* p = recvArray)
            {
                PcCmdHead* head = (PcCmdHead*)p;

                // Any other command type returns 0 with dgrop, did and adr cleared and nmlData
                // left at its defaults, so the caller can try another parser.
                if (head->dtype != MD_MNL_RCMD)
                {
                    dgrop = 0;
                    did = 0;

                    adr = null;
                    return 0;
                }

                dgrop = head->dgrop;
                did = head->did;

                // A reply of eight bytes or fewer has no address or body. Group and id are still
                // reported, adr stays null and nmlData keeps its defaults.
                if (recvArray.Length <= 8)
                {
                    adr = null;
                    return recvArray.Length;
                }

                // The two bytes right after the header are turned into four uppercase hex digits
                // by hex_asc, e.g. 0x12,0xAB gives "12AB".
                for (int i = 0; i < 2; i++)
                {
                    a[i] = recvArray[sizeof(PcCmdHead) + i];
                }

                hex_asc(a, out b, 2);
                adr = System.Text.Encoding.Default.GetString(b, 0, b.Length);

                // The struct is first written to unmanaged memory with its default values and then
                // overwritten by the received bytes, so fields the reply does not reach keep their
                // defaults.
                int size = Marshal.SizeOf(nmlData);
                IntPtr ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(nmlData, ptr, false);
                // The body starts four bytes after the header: the two address bytes plus two more
                // that are not read here. The copy is limited by the header's len minus those
                // four, by the struct size and by the bytes actually received, and a count of zero
                // or less skips it.
                int count = Math.Min(Math.Min(head->len - 4, size), recvArray.Length - sizeof(PcCmdHead) - 4);
                if (count > 0)
                    Marshal.Copy(recvArray, sizeof(PcCmdHead) + 4, ptr, count);
                nmlData = (MdNmlData)Marshal.PtrToStructure(ptr, typeof(MdNmlData));
                Marshal.FreeHGlobal(ptr);
            }

            // Success returns the whole received length, not the number of bytes copied into the
            // struct.
            return recvArray.Length;
        }
        /// <summary>
        /// 解析IO参数
        /// </summary>
        /// <param name="recvArray"></param>
        /// <param name="dgrop"></param>
        /// <param name="did"></param>
        /// <param name="iompara"></param>
        /// <returns></returns>
        public unsafe int iomRdInfo(byte[] recvArray, out byte dgrop, out byte did, out IOMConfig iompara)
        {
            iompara = new IOMConfig();

            fixed (byte* p = recvArray)
            {
                PcCmdHead* head = (PcCmdHead*)p;

                // Either IO-module read code is accepted; any other type returns 0 with dgrop and
                // did zeroed.
                if((head->dtype != CAN_IOM_RCMD) && (head->dtype != RS485_IOM_RCMD))
                {
                    dgrop = 0;
                    did = 0;
                    return 0;
                }

                dgrop = head->dgrop;
                did = head->did;

                int size = Marshal.SizeOf(iompara);
                IntPtr ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(iompara, ptr, false);
                // Unlike normalPara there is no address prefix and no short-length check. The
                // struct is filled from the byte right after the header, limited by len, the
                // struct size and the bytes received.
                Marshal.Copy(recvArray, sizeof(PcCmdHead), ptr, Math.Min(Math.Min((int)head->len, size), recvArray.Length - sizeof(PcCmdHead)));
                iompara = (IOMConfig)Marshal.PtrToStructure(ptr, typeof(IOMConfig));
                Marshal.FreeHGlobal(ptr);
            }
            return recvArray.Length;
        }


        /// <summary>
        /// 解析所有的普通信息（下位机工作信息）,此函数一定要写在normalPara之后，因为他们都返回MD_MNL_RCMD
        /// </summary>
        /// <param name="recvArray"></param>
        /// <param name="dgrop"></param>
        /// <param name="did"></param>
        /// <param name="adr"></param>
        /// <param name="paraData"></param>
        /// <returns></returns>
        public unsafe int normalInfo(byte[] recvArray, out byte dgrop, out byte did, out string adr, out MdParaData paraData)
        {
            byte[] a = new byte[2], b;
            paraData = new MdParaData();

            fixed (byte* p = recvArray)
            {
                PcCmdHead* head = (PcCmdHead*)p;

                // Only MD_PARA_RCMD replies are accepted. The rest of the layout matches
                // normalPara: two address bytes, two skipped bytes, then the struct body.
                if (head->dtype != MD_PARA_RCMD)
                {
                    dgrop = 0;
                    did = 0;

                    adr = null;
                    return 0;
                }

                dgrop = head->dgrop;
                did = head->did;

                if (recvArray.Length <= 8)
                {
                    adr = null;
                    return recvArray.Length;
                }

                for (int i = 0; i < 2; i++)
                {
                    a[i] = recvArray[sizeof(PcCmdHead) + i];
                }

                hex_asc(a, out b, 2);
                adr = System.Text.Encoding.Default.GetString(b, 0, b.Length);

                // Defaults are marshalled out first and the received body is copied over them, so
                // a short reply leaves the later fields of paraData at their defaults.
                int size = Marshal.SizeOf(paraData);
                IntPtr ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(paraData, ptr, false);
                int count = Math.Min(Math.Min(head->len - 4, size), recvArray.Length - sizeof(PcCmdHead) - 4);
                if (count > 0)
                    Marshal.Copy(recvArray, sizeof(PcCmdHead) + 4, ptr, count);
                paraData = (MdParaData)Marshal.PtrToStructure(ptr, typeof(MdParaData));
                Marshal.FreeHGlobal(ptr);
            }
            return recvArray.Length;
        }
        /// <summary>
        /// 解析变量(YB_Z_RCMD)的参数配置信息
        /// </summary>
        /// <param name="recvArray"></param>
        /// <param name="dgrop"></param>
        /// <param name="did"></param>
        /// <param name="paraData"></param>
        /// <returns></returns>
        public unsafe int normalbj(byte[] recvArray, out byte dgrop, out byte did, out MessageFrame paraData)
        {
            paraData = new MessageFrame();

            fixed (byte* p = recvArray)
            {
                PcCmdHead* head = (PcCmdHead*)p;

                // Only YB_Z_RCMD replies are parsed; others return 0 with dgrop and did zeroed.
                if (head->dtype != YB_Z_RCMD)
                {
                    dgrop = 0;
                    did = 0;
                    return 0;
                }

                dgrop = head->dgrop;
                did = head->did;

                // Replies of eight bytes or fewer report group and id but leave paraData at its
                // defaults.
                if (recvArray.Length <= 8)
                {
                    return recvArray.Length;
                }
                int size = Marshal.SizeOf(paraData);
                IntPtr ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(paraData, ptr, false);
                // The MessageFrame is filled from the first byte after the header, with no address
                // prefix, and is bounded by len, the struct size and the received length.
                Marshal.Copy(recvArray, sizeof(PcCmdHead), ptr, Math.Min(Math.Min((int)head->len, size), recvArray.Length - sizeof(PcCmdHead)));
                paraData = (MessageFrame)Marshal.PtrToStructure(ptr, typeof(MessageFrame));
                Marshal.FreeHGlobal(ptr);
            }
            return recvArray.Length;
        }

        /// <summary>
        /// Formats one received data group as display text, reading the payload as little-endian
        /// 16-bit words. Only group 0 (did 0) with at least six words carries the header values,
        /// and only then is num set to the point count. Other groups produce just the
        /// sequence-number line.
        /// </summary>
        private unsafe string gongTuData(byte[] recvArray, ref int num, out ushort[] data, out int did)
        {
            string str;

            fixed(byte* p=recvArray)
            {
                PcCmdHead* head=(PcCmdHead*)p;

                // Math.Min keeps start plus length inside the array, so the conversion here does
                // not return null. An odd byte count drops the last byte.
                byteArraytoushortArray(recvArray, sizeof(PcCmdHead), Math.Min(head->len, recvArray.Length - sizeof(PcCmdHead)), out data);

                did = head->did;

                str = "数据组顺序号：" + did.ToString();

                if (head->did == 0 && data.Length >= 6)
                {
                    // Both times are counted in 10 ms units, so a word of 25 is shown as 250ms.
                    str = str + "    同步时间：" + (data[0] * 10).ToString() + "ms";
                    str = str + "    时间标记：" + (data[1] * 10).ToString() + "ms";
                    str = str + "\r\n点数：" + (data[2]).ToString();

                    num = data[2];

                    // Stroke is stored in thousandths of a metre, so 3456 prints as 3.456m.
                    str = str + "    冲程：" + ((double)data[3] / 1000).ToString("0.000") + "m";
                    str = str + "    周期：" + (data[4]).ToString();

                    // The low byte of word 5 selects the mode text. A value outside the three
                    // known modes adds no mode text, but the algorithm is still printed from the
                    // high byte; e.g. 0x0201 gives 原始数据 and algorithm 2.
                    switch ((byte)data[5])
                    {
                        case GTUSJ:
                            str += "    功图模式：功图数据";
                            break;
                        case YSSJ:
                            str += "    功图模式：原始数据";
                            break;
                        case FZSJ:
                            str += "    功图模式：仿真数据";
                            break;
                    }

                    str = str + "    算法：" + ((byte)(data[5] >> 8)) + "\r\n";
                }
                else
                {
                    str += "\r\n";
                }
            }
            return str;
        }

        /// <summary>
        /// Splits a reply into its header fields and a copy of the len bytes that follow, without
        /// checking the type. If fewer than len bytes follow the header, Array.Copy throws. It
        /// returns the payload length, so 0 for an empty payload.
        /// </summary>
        public unsafe int recvData(byte[] recvArray, out byte dtype, out byte dgrop, out byte did, out byte[] data)
        {
            fixed (byte* p = recvArray)
            {
                PcCmdHead* head = (PcCmdHead*)p;

                dtype = head->dtype;
                dgrop = head->dgrop;
                did = head->did;
                data = new byte[head->len];
                Array.Copy(recvArray, sizeof(PcCmdHead), data, 0, data.Length);
                return data.Length;
            }
        }
        /// <summary>
        /// 把用作修改参数时输入的字符串转换成字符数组（最终用hex型数据表示的一系列数据）。
        /// 
        /// 例如123456，在用户文本框中一个文本框输入一个字节数据，这样做可以减少用户的
        /// 操作，如果123456输入123456则这个函数会自动的把数据转换成有效数据，即自动在最
        /// 前边加0，以满足转换的需求。
        /// </summary>
        /// <param name="str_c">输入待转换的字符串</param>
        /// <param name="str_d">输出转换好的字符数组</param>
        /// <returns>buff的长度</returns>
        public ushort sx2toi_buf(byte[] str_c, ref byte[] str_d)
        {
            int j, i, count;
            byte[] str = new byte[4];
            count = str_c.Length;

            // Empty input replaces str_d with an empty array and returns 0. Otherwise str_d is
            // written but not reallocated, so the caller must supply room for (n+1)/2 bytes.
            if (count == 0)
            {
                str_d = new byte[0];
                return 0;
            }

            j = 0;
            i = 0;

            // An odd count puts ASCII '0' (48) before the first digit, so "12345" becomes
            // 0x01,0x23,0x45 and returns 3. An even count takes the first two digits as a pair, so
            // "1234" gives 0x12,0x34 and returns 2.
            if (((count % 2) != 0))
            {
                str[0] = 48;
            }
            else
            {
                str[0] = str_c[j];
                j++;
                count--;
            }
            str[1] = str_c[j];
            j++;
            count--;
            str_d[i] = sx2toi(str);
            i++;
            // After the first byte the remaining count is always even, so the loop reads whole
            // pairs.
            while (count > 0)
            {
                str[0] = str_c[j];
                str[1] = str_c[j + 1];
                str_d[i] = sx2toi(str);
                count -= 2;
                i++;
                j += 2;
            }

            return (ushort)(i);
        }
        /// <summary>
        /// 把字符数组转化中字节数据的一个函数，主要用于接收相应数据数组的转换，
        /// 准确的说代表ASC转换成hex
        /// </summary>
        /// <param name="str">输入待转换的字符数组，长度为2</param>
        /// <returns>字符数组转换成字节后</returns>
        public byte sx2toi(byte[] str)
        {
            // Each character gives one nibble, and only str[0] and str[1] are read. Digits and
            // upper- or lower-case A to F are accepted, and any other character counts as 0, e.g.
            // "G5" gives 0x05.
            byte ch = 0;

            if ((str[0] >= '0') && (str[0] <= '9'))
                ch = (byte)((str[0] - '0') << 4);
            else if ((str[0] >= 'A') && (str[0] <= 'F'))
                ch = (byte)((str[0] - 'A' + 10) << 4);
            else if ((str[0] >= 'a') && (str[0] <= 'f'))
                ch = (byte)((str[0] - 'a' + 10) << 4);

            if ((str[1] >= '0') && (str[1] <= '9'))
                ch += (byte)(str[1] - '0');
            else if ((str[1] >= 'A') && (str[1] <= 'F'))
                ch += (byte)(str[1] - 'A' + 10);
            else if ((str[1] >= 'a') && (str[1] <= 'f'))
                ch += (byte)(str[1] - 'a' + 10);

            return ch;
        }
        /// <summary>
        /// 把hex型转换成ASCII码型，其实就把一个字节，转换成两个可见字符，
        /// 可见字符的几何定义在程序中唯一的定义了，i类型：val取值范围：[0x0，0xf]
        /// </summary>
        /// <param name="data">输入待转换的当个字节数据</param>
        /// <param name="str">输出对应的ASCII码</param>
        public void itosx2(byte data, out byte[] str)
        {
            // The high nibble goes to str[0] and the low nibble to str[1], always as uppercase,
            // e.g. 0x3C gives '3','C'. sx2toi reverses this.
            str = new byte[2];

            byte temp1, temp2;
            temp1 = (byte)((data & 0xf0) >> 4);
            temp2 = (byte)(data & 0x0f);

            if (temp1 <= 9)
                str[0] = (byte)('0' + temp1);
            else
                str[0] = (byte)('A' + temp1 - 10);

            if (temp2 <= 9)
                str[1] = (byte)('0' + temp2);
            else
                str[1] = (byte)('A' + temp2 - 10);
        }
        /// <summary>
        /// 把hex的数组数据转换为对应的ASCII数组
        /// </summary>
        /// <param name="hex_buf">待转换的hex数组</param>
        /// <param name="asc_buf">输出对应的ASCII数组</param>
        public void hex_asc(byte[] hex_buf, out byte[] asc_buf, int num)
        {
            // The output is exactly 2*num bytes, so hex_buf must hold at least num bytes.
            asc_buf = new byte[num * 2];

            for (ushort i = 0; i < num; i++)
            {
                byte[] temp;
                itosx2(hex_buf[i], out temp);
                asc_buf[i * 2] = temp[0];
                asc_buf[i * 2 + 1] = temp[1];
            }
        }
        /// <summary>
        /// 把byte类型的数组转换成ushort类型的数组
        /// </summary>
        /// <param name="byteArray">byte类型的数组</param>
        /// <param name="start">待转换的起始下标</param>
        /// <param name="len">待转换的元素个数（byte类型）</param>
        /// <param name="ushortArray">转换后的数组</param>
        public void byteArraytoushortArray(byte[] byteArray, int start, int len, out ushort[] ushortArray)
        {
            // A range that runs past the end of the array gives null rather than a partial result.
            if (byteArray.Length < start + len)
            {
                ushortArray = null;
            }
            else
            {
                // Each pair is read low byte first, so 0x34,0x12 becomes 0x1234. With an odd len
                // the loop bound stops before the unpaired last byte, so len 5 yields two values.
                ushortArray = new ushort[len / 2];

                for (int i = start, j = 0; i < start + len - 1; i += 2, j++)
                {
                    ushortArray[j] = (ushort)((byteArray[i + 1] << 8) + byteArray[i]);
                }
            }
        }
        /// <summary>
        /// 算出字符串中汉字的个数
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int GetResult(string str)
        {
            // Counts only characters in U+4E00 to U+9FA5 by comparing lengths before and after
            // removal, e.g. "井1号" gives 2.
            int count = str.Length;
            str = Regex.Replace(str, @"[\u4e00-\u9fa5]", ""); //这一句是替换掉汉字字符，剩余的就是为替换掉的汉字的个数。
            count = count - str.Length;
            return count;
        }
        /// <summary>
        /// 无线传输AT 指令
        /// </summary>
        /// <param name="cmd_buf"></param>
        /// <param name="len"></param>
        /// <param name="tx_buf"></param>
        /// <returns></returns>
        public ushort zb_tx_AT(byte[] cmd_buf, byte len, out byte[] tx_buf)
        {
            byte i;

            // datalen covers the type byte, the 0x01 byte and the command, and is written
            // big-endian in bytes 1 and 2. The frame adds the 0x7E start byte, the two length
            // bytes and a trailing checksum, so len 2 gives datalen 4 and an 8-byte frame.
            ushort datalen = (ushort)(len + 2);

            tx_buf = new byte[(datalen + 4)];
            tx_buf[0] = 0x7e;
            tx_buf[1] = (byte)(datalen >> 8);
            tx_buf[2] = (byte)datalen;

            tx_buf[3] = ZB_AT_TX;      //AT指令
            tx_buf[4] = 0x01;          //生效          

            // cmd_buf must hold at least len bytes.
            for (i = 0; i < len; i++)
                tx_buf[i + 5] = cmd_buf[i];

            // The checksum covers only the datalen bytes from offset 3, not the start byte or the
            // length bytes.
            byte[] data = new byte[datalen];

            for (int j = 0; j < data.Length; j++)
            {
                data[j] = tx_buf[j + 3];
            }

            i = ARC(data, datalen);

            tx_buf[datalen + 3] = i;

            return (ushort)(datalen + 4);
        }

        /// <summary>
        /// Adds the bytes modulo 256 and subtracts the sum from 0xFF, so the bytes plus the result
        /// sum to 0xFF. For example, 0x08,0x01,0x41,0x42 sum to 0x8C and give 0x73.
        /// </summary>
        public byte ARC(byte[] buf, ushort len)
        {
            ushort i;
            byte temp = 0;
            for (i = 0; i < len; i++)
                temp += buf[i];
            temp = (byte)(0xff - temp);

            return temp;
        }
        /// <summary>
        /// 在需要发送的字节数组上面加入通讯协议头，下传命令帧头
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="send_buf"></param>
        /// <returns></returns>
        public unsafe int addComHead(byte[] buf, out byte[] send_buf)
        {
            // The payload is copied from index 2, after the 0x01 byte and COMCMD; the array length
            // comes from sizeof(COMHead).
            send_buf = new byte[buf.Length + sizeof(COMHead)];

            send_buf[0] = 0x01;
            send_buf[1] = COMCMD;
            Array.Copy(buf, 0, send_buf, 2, buf.Length);
            return send_buf.Length;
        }
        /// <summary>
        /// 移除从网络或者其他通讯形式获取的数据帧的帧头(上传命令帧头)
        /// </summary>
        public int removeComHead(byte[] recv_buf, int len, out byte[] buf)
        {
            // Only the second byte is checked for COMCMD, not the first. A match returns the first
            // len bytes minus the two-byte prefix, so len must be at least 2 and within recv_buf.
            // A mismatch returns 0 with buf null.
            if (recv_buf[1] == COMCMD)
            {
                buf = new byte[len - 2];
                Array.Copy(recv_buf, 2, buf, 0, len - 2);
                return buf.Length;
            }
            buf = null;
            return 0;
        }



    }
}
