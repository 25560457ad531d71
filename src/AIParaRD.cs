/*
 * Fixed 24-byte record with no padding: a one-byte unit and point, then nine two-byte fields for
 * analog, pressure and flow mode, then a four-byte md_num array.
 */
namespace PRIVIREX
{
    public unsafe struct AIParaRD
    {
        public byte unit;
        public byte point;
        public fixed byte AnalogFast0[2];
        public fixed byte AnalogNormal0[2];
        public fixed byte AnalogFast1[2];
        public fixed byte AnalogNormal1[2];
        public fixed byte PressureFast0[2];
        public fixed byte PressureNormal0[2];
        public fixed byte PressureFast1[2];
        public fixed byte PressureNormal1[2];
        public fixed byte FlowMode[2];
        public fixed byte md_num[4];
    }
}
