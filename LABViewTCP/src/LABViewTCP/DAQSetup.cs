using System;
using System.Runtime.InteropServices;

namespace LABViewTCP
{
    [StructLayoutAttribute(LayoutKind.Explicit)]
    public struct DAQSetup
    {
        [FieldOffsetAttribute(0)]
        [MarshalAsAttribute(UnmanagedType.ByValTStr,SizeConst=1024)]
        public String ChanNames;

        /// <summary>
        /// ChanNames fills bytes 0–1023, so resizing it means moving this offset too.
        /// </summary>
        [FieldOffsetAttribute(1024)]
        [MarshalAsAttribute(UnmanagedType.ByValTStr,SizeConst=512)]
        public String ChanEnableds;
    }
}
