/*
 * Value types whose sequential layouts mirror fixed binary records, so each can be copied to or
 * from a byte buffer by position. Fixed-size buffers carry the array fields inline, which is why
 * most types are unsafe. The types hold data only: none has methods, and none refers to another.
 */
using System.Runtime.InteropServices;

namespace PRIVIREX
{
    /// <summary>
    /// Pack = 1 allows no padding. The six leading bytes put slpt at offset 6 and yxsj at 12, and
    /// the 16 ushorts of AiData span offsets 14 to 45, for 46 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public unsafe struct MdNmlData
    {
        public byte code;
        public byte mtype;
        public byte mdgrp;
        public byte mdsnum;
        public byte rtxab;
        public byte bt;
        public ushort slpt;

        public ushort mdst;
        public ushort rtxn;

        public ushort yxsj;

        public fixed ushort AiData[16];

    }

    /// <summary>
    /// Default packing adds no gaps here. hd_ver lands at offset 28 and md_man ends at 67, for 68
    /// bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct MdParaData
    {
        public byte code;
        public byte mtype;
        public byte mdgrp;
        public byte mdsnum;

        public fixed byte dv_num[16];
        public fixed byte my_code[8];

        public ushort hd_ver;
        public ushort sf_ver;

        public fixed byte md_ip[8];
        public fixed byte md_ex[12];
        public fixed byte md_man[16];
    }

    /// <summary>
    /// md_num ends at offset 27, so hd_ver starts at 28. The four single bytes fill offsets 32 to
    /// 35, and ExtraData fills 36 to 43, for 44 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct RpcPara
    {
        public fixed byte md_code[8];
        public fixed byte md_num[20];
        public ushort hd_ver;
        public ushort sf_ver;

        public byte Reserved;
        /// <summary>
        /// td and th are signed, so each holds -128 to 127.
        /// </summary>
        public sbyte td;
        public sbyte th;
        public byte ip;
        public fixed byte ExtraData[8];
    }

    /// <summary>
    /// Four bytes followed by six ushorts give 16 bytes with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RpcCmdSt
    {
        public byte rpcst;
        public byte Reserved0;
        public byte gtu_cjcmd;
        public byte gtu_cjst;
        public ushort gtu_cjtime;
        public ushort gtu_sttime;
        public ushort gtunum;
        public ushort yxsj;
        public ushort xdwd;
        public ushort sjwd;
    }

    /// <summary>
    /// The five leading ushorts fill 10 bytes, so mode sits at offset 10 and recv at 16 to 31.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct GtuPara
    {
        public ushort SyncStartCount;
        public ushort SyncSlotPoint;
        public ushort pnum;
        public ushort slen;
        public ushort tlen;

        public byte mode;
        public byte calm;
        public ushort min_zh;
        public ushort max_zh;
        public fixed byte recv[16];
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct AIParaWR
    {
        public byte unit;
        public byte point;
        /// <summary>
        /// Two-byte values kept as byte pairs have 1-byte alignment. Their byte order is set by
        /// whoever fills them, not by the struct.
        /// </summary>
        public fixed byte Field0Data[2];
        public fixed byte Num0Data[2];
        public fixed byte Field1Data[2];
        public fixed byte Num1Data[2];
        public fixed byte FmsData[2];
        public fixed byte md_num[4];
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct IOMConfig
    {
        public byte module_type;
        public byte module_address;
        public byte signal_type;
        public byte scan_time;

        public ushort d_address;
        public ushort s_address;
        public ushort reg_num;

        public fixed byte ReservedConfig[2];
        public ushort err_count;

        public byte state;
        public byte Label;
    }

    /// <summary>
    /// The fields end at offset 8 with atusel. Ushort alignment then adds one padding byte, making
    /// the size 10.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct MdCtlPara
    {
        public ushort crc;
        public ushort gtut;

        public ushort gtunum;
        public byte gtmode;
        public byte gtsf;
        public byte atusel;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct PtlHead
    {
        public byte xytype;
        public byte code;
        public byte mtype;
        public byte grpnum;

        public byte bnum;
        public byte dtype;
        public byte cmd;
        public byte rrr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct PcCmdHead
    {
        public byte xytype;
        public byte code;
        public byte dtype;
        public byte dgrop;

        public byte did;
        public byte len;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct COMHead
    {
        public byte station;
        public byte cmd;
    }

    /// <summary>
    /// Every field is byte-sized, so there is no padding, and the record is 41 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ComCfg
    {
        public byte chl;
        public byte pl;
        public fixed byte id[2];
        public fixed byte maxsleep[2];
        public byte xytype;
        public byte grpnum;
        public byte bnum;
        public fixed byte routeadr[8];
        public fixed byte desadr[8];
        public fixed byte name[16];
    }
}
