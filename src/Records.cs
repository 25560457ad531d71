/*
 * Declares value types whose fields lay out binary records: a device parameter page, a remote
 * update header, wireless meter replies and a message frame. Each nested buffer struct reserves a
 * fixed byte count through its StructLayout Size while declaring only its first element, so the
 * enclosing record keeps the full width. Elements past the first can only be reached through
 * pointers or marshalling. The file holds no methods; any code that fills or reads these records
 * must keep field order and sizes unchanged.
 */
using System.Windows.Forms;

namespace PRIVIREX
{    
    /// <summary>
    /// Fields are laid out in declaration order, the default for C# structs, and every field sits
    /// on its natural alignment. Summing the commented sizes gives
    /// 2+2+20+1+1+2+1+1+2+1+1+2+6+4+2+4+4+32 = 88 bytes, with Key starting at offset 56. Moving a
    /// one-byte field next to a ushort could add padding and shift every later offset.
    /// </summary>
    public struct RtuPara
    {
        public ushort Checksum;                // 参数CRC 页首 2byte
        public ushort Reserved;                // 重设轮数 2byte
        public NameBuffer name;                // 设备型号名 20byte
        public byte us0_station;               // USART0 -本机站址 1byte
        public byte KeyEnabled;                // 看门狗-是否允许 1byte
        public ushort us0_baud;                // USART0 -波特率 2byte
        public byte us1_station;               // USART1 -本机站址 1byte
        public byte yj_type;                   // 遥控方式  1byte
        public ushort us1_baud;                // USART1 -波特率 2byte
        public byte Channel;                   // 信道选择 1byte
        public byte PowerLevel;                // 载波频率 对应不同信道 1byte
        public ushort id;                      // 无线表计PANID 2byte
        public NetIdBuffer net_id;             // 以太网IP&MAC 6byte
        public IpBuffer net_ip;                // 以太网IP&MAC 4byte
        public ushort net_port;                // 以太网端口 2byte
        public MaskBuffer net_mask;            // 以太网掩码 4byte
        public GatewayBuffer net_gateway;      // 以太网网关 4byte
        public KeyBuffer Key;                  // 看门狗-参数 32byte

        /// <summary>
        /// Size = 32 pads this struct to 32 bytes even though it declares one byte.
        /// FixedElementField is only the first byte of the block, and the other buffers below
        /// follow the same pattern with their own sizes.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 32)]
        public unsafe struct KeyBuffer
        {

            public byte FixedElementField;
        }        

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 20)]
        public unsafe struct NameBuffer
        {

            public byte FixedElementField;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 4)]
        public unsafe struct GatewayBuffer
        {

            public byte FixedElementField;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 6)]
        public unsafe struct NetIdBuffer
        {

            public byte FixedElementField;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 4)]
        public unsafe struct IpBuffer
        {

            public byte FixedElementField;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 4)]
        public unsafe struct MaskBuffer
        {

            public byte FixedElementField;
        }
    }
    /// <summary>
    /// Four ushorts with no padding give an 8-byte header.
    /// </summary>
    public struct UPDATE_HEAD
    {//远程更新消息头
        public ushort cmd;                     //命令
        public ushort type;                    //类型
        public ushort block_num;               //编号
        public ushort len;                     //长度
    };

    /// <summary>
    /// This reply is 6 bytes: len at offset 0, id at 2, state at 3 and the 2-byte cmd block at 4.
    /// </summary>
    public struct ZbAtRx
    {//无线表计-访问命令-返回
        public ushort len;                     //总数据长度
        public byte id;                        //身份
        public byte state;                     //状态
        public AtCommandBuffer cmd;            //数据域 含读写位 2byte

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 2)]
        public unsafe struct AtCommandBuffer
        {

            public byte FixedElementField;
        }
    }

    /// <summary>
    /// Offsets are len at 0, option at 2, Reserved at 3, Address64 spanning 4 to 11 and Address16
    /// spanning 12 to 13, for 14 bytes in all.
    /// </summary>
    public struct ZbDataRx
    {//无线表计-数据类-返回
        public ushort len;                     //总数据长度
        public byte option;                    //操作 08 15 55
        public byte Reserved;                  //重设轮数
        public Address64Buffer Address64;      //操作地址长度
        public Address16Buffer Address16;      //操作地址-数据

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 2)]
        public unsafe struct Address16Buffer
        {
            public byte FixedElementField;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8)]
        public unsafe struct Address64Buffer
        {
            public byte FixedElementField;
        }
    }

    /// <summary>
    /// This reply extends the ZbAtRx layout with an 8-byte address at offset 6 and a 2-byte address
    /// at offset 14, for 16 bytes in all.
    /// </summary>
    public struct ZbRAtRx
    {//无线表计-读数命令-返回
        public ushort len;                     //总数据长度
        public byte id;                        //身份
        public byte state;                     //状态
        public RemoteCommandBuffer cmd;        //数据域 含读写位 2byte
        public RemoteAddress64Buffer Address64; //读64
        public RemoteAddress16Buffer Address16; //读16

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 2)]
        public unsafe struct RemoteAddress16Buffer
        {
            public byte FixedElementField;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8)]
        public unsafe struct RemoteAddress64Buffer
        {
            public byte FixedElementField;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 2)]
        public unsafe struct RemoteCommandBuffer
        {

            public byte FixedElementField;
        }
    }
        
    /// <summary>
    /// Four single-byte header fields at offsets 0 to 3 are followed by the 32-byte data block, so
    /// the frame is 36 bytes.
    /// </summary>
    public struct MessageFrame
    {
        public byte code;
        public byte mtype;
        public byte MessageGroup;
        public byte MessageSerial;
        public MessageDataBuffer data;


        /// <summary>
        /// Here the first element is a ushort, so the 32 bytes hold 16 two-byte values and the
        /// block is aligned to 2.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 32)]
        public unsafe struct MessageDataBuffer
        {

            public ushort FixedElementField;
        }
    }
}
