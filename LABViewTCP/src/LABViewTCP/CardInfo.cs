/*
 * Describes an 84-byte unmanaged record for marshalling, with each private field pinned at an
 * explicit byte offset and given a fixed unmanaged type.
 */
using System;
using System.Runtime.InteropServices;

namespace LABViewTCP
{
    [StructLayoutAttribute(LayoutKind.Explicit)]
    public struct CardInfo
    {
        [FieldOffsetAttribute(0)]
        [MarshalAsAttribute(UnmanagedType.I4)]
        private Int32 iNum_Chans;

        [FieldOffsetAttribute(4)]
        [MarshalAsAttribute(UnmanagedType.I4)]
        private Int32 IWS_Num;

        [FieldOffsetAttribute(8)]
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 64)]
        private Char[] Card_Name;

        /// <summary>
        /// Offset 72 is 8 plus 64, one byte per character slot; the boolean marshals as a 4-byte
        /// BOOL, so the next field starts at 76.
        /// </summary>
        [FieldOffsetAttribute(72)]
        [MarshalAsAttribute(UnmanagedType.Bool)]
        private Boolean Digital_Not_Analog_Chans;

        [FieldOffsetAttribute(76)]
        [MarshalAsAttribute(UnmanagedType.I4)]
        private Int32 Master_NotSlave;

        [FieldOffsetAttribute(80)]
        [MarshalAsAttribute(UnmanagedType.I4)]
        private Int32 Internal_Trigger_Rate;
    }
}
