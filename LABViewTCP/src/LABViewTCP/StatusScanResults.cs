/*
 * Defines a fixed binary record of 159 four-byte values, each pinned to an explicit byte offset so
 * the struct maps directly onto a flat 636-byte block. The first 150 fields are floats in six runs
 * of 25 (three Ave runs, then three STD runs in the same No, Pos, Neg order), followed by three
 * further floats and six 32-bit integers. Offsets rise by exactly 4 bytes per field with no gaps
 * or overlaps, so a field's offset is always 4 times its position in declaration order. The type
 * has no methods and no state beyond the stored values.
 */
using System.Runtime.InteropServices;

namespace LABViewTCP
{
    /// <summary>
    /// Explicit layout makes the runtime place each field only at its FieldOffset, whatever the
    /// declaration order, and C# rejects any field here that lacks one. The last field sits at 632
    /// and is 4 bytes wide, so the struct spans 636 bytes, a multiple of 4, with no trailing
    /// padding. To insert a field, every offset after it must move by 4; otherwise two fields share
    /// bytes and overwrite each other with no error.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct StatusScanResults
    {
        /// <summary>
        /// The NoShuntAve run fills bytes 0 to 99, and NoShuntAveN sits at (N - 1) * 4, so
        /// NoShuntAve10 is at 9 * 4 = 36. R4 is a 4-byte IEEE single, which is float's default
        /// marshaling; it is spelled out on every field so the unmanaged width is visible next to
        /// each offset.
        /// </summary>
        [FieldOffset(0)][MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve01;
        [FieldOffset(4)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve02;
        [FieldOffset(8)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve03;
        [FieldOffset(12)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve04;
        [FieldOffset(16)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve05;
        [FieldOffset(20)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve06;
        [FieldOffset(24)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve07;
        [FieldOffset(28)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve08;
        [FieldOffset(32)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve09;
        [FieldOffset(36)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve10;
        [FieldOffset(40)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve11;
        [FieldOffset(44)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve12;
        [FieldOffset(48)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve13;
        [FieldOffset(52)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve14;
        [FieldOffset(56)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve15;
        [FieldOffset(60)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve16;
        [FieldOffset(64)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve17;
        [FieldOffset(68)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve18;
        [FieldOffset(72)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve19;
        [FieldOffset(76)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve20;
        [FieldOffset(80)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve21;
        [FieldOffset(84)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve22;
        [FieldOffset(88)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve23;
        [FieldOffset(92)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve24;
        /// <summary>
        /// NoShuntAve25 is the last of its run, at 24 * 4 = 96, occupying bytes 96 to 99 just
        /// before the next run starts at 100.
        /// </summary>
        [FieldOffset(96)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntAve25;
        /// <summary>
        /// The PosShuntAve run fills bytes 100 to 199; its base is 25 * 4 = 100, and PosShuntAveN
        /// sits at 100 + (N - 1) * 4, so PosShuntAve17 is at 100 + 64 = 164.
        /// </summary>
        [FieldOffset(100)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve01;
        [FieldOffset(104)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve02;
        [FieldOffset(108)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve03;
        [FieldOffset(112)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve04;
        [FieldOffset(116)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve05;
        [FieldOffset(120)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve06;
        [FieldOffset(124)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve07;
        [FieldOffset(128)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve08;
        [FieldOffset(132)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve09;
        [FieldOffset(136)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve10;
        [FieldOffset(140)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve11;
        [FieldOffset(144)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve12;
        [FieldOffset(148)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve13;
        [FieldOffset(152)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve14;
        [FieldOffset(156)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve15;
        [FieldOffset(160)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve16;
        [FieldOffset(164)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve17;
        [FieldOffset(168)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve18;
        [FieldOffset(172)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve19;
        [FieldOffset(176)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve20;
        [FieldOffset(180)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve21;
        [FieldOffset(184)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve22;
        [FieldOffset(188)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve23;
        [FieldOffset(192)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve24;
        [FieldOffset(196)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntAve25;
        /// <summary>
        /// The NegShuntAve run fills bytes 200 to 299, at 200 + (N - 1) * 4; NegShuntAve25
        /// therefore lands at 200 + 96 = 296. This completes the three Ave runs, 75 floats or 300
        /// bytes.
        /// </summary>
        [FieldOffset(200)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve01;
        [FieldOffset(204)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve02;
        [FieldOffset(208)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve03;
        [FieldOffset(212)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve04;
        [FieldOffset(216)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve05;
        [FieldOffset(220)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve06;
        [FieldOffset(224)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve07;
        [FieldOffset(228)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve08;
        [FieldOffset(232)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve09;
        [FieldOffset(236)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve10;
        [FieldOffset(240)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve11;
        [FieldOffset(244)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve12;
        [FieldOffset(248)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve13;
        [FieldOffset(252)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve14;
        [FieldOffset(256)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve15;
        [FieldOffset(260)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve16;
        [FieldOffset(264)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve17;
        [FieldOffset(268)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve18;
        [FieldOffset(272)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve19;
        [FieldOffset(276)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve20;
        [FieldOffset(280)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve21;
        [FieldOffset(284)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve22;
        [FieldOffset(288)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve23;
        [FieldOffset(292)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve24;
        [FieldOffset(296)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntAve25;
        /// <summary>
        /// The STD runs repeat the Ave runs in the same No, Pos, Neg order, so each STD field sits
        /// exactly 300 bytes after the Ave field with the same prefix and number: NoShuntAve07 is
        /// at 24 and NoShuntSTD07 at 324. The NoShuntSTD run fills bytes 300 to 399.
        /// </summary>
        [FieldOffset(300)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD01;
        [FieldOffset(304)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD02;
        [FieldOffset(308)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD03;
        [FieldOffset(312)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD04;
        [FieldOffset(316)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD05;
        [FieldOffset(320)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD06;
        [FieldOffset(324)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD07;
        [FieldOffset(328)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD08;
        [FieldOffset(332)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD09;
        [FieldOffset(336)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD10;
        [FieldOffset(340)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD11;
        [FieldOffset(344)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD12;
        [FieldOffset(348)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD13;
        [FieldOffset(352)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD14;
        [FieldOffset(356)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD15;
        [FieldOffset(360)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD16;
        [FieldOffset(364)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD17;
        [FieldOffset(368)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD18;
        [FieldOffset(372)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD19;
        [FieldOffset(376)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD20;
        [FieldOffset(380)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD21;
        [FieldOffset(384)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD22;
        [FieldOffset(388)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD23;
        [FieldOffset(392)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD24;
        [FieldOffset(396)] [MarshalAs(UnmanagedType.R4)]
        public float NoShuntSTD25;
        /// <summary>
        /// The PosShuntSTD run fills bytes 400 to 499, at 400 + (N - 1) * 4, and mirrors
        /// PosShuntAve at 100 to 199; for example, PosShuntSTD20 is at 400 + 76 = 476.
        /// </summary>
        [FieldOffset(400)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD01;
        [FieldOffset(404)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD02;
        [FieldOffset(408)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD03;
        [FieldOffset(412)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD04;
        [FieldOffset(416)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD05;
        [FieldOffset(420)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD06;
        [FieldOffset(424)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD07;
        [FieldOffset(428)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD08;
        [FieldOffset(432)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD09;
        [FieldOffset(436)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD10;
        [FieldOffset(440)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD11;
        [FieldOffset(444)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD12;
        [FieldOffset(448)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD13;
        [FieldOffset(452)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD14;
        [FieldOffset(456)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD15;
        [FieldOffset(460)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD16;
        [FieldOffset(464)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD17;
        [FieldOffset(468)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD18;
        [FieldOffset(472)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD19;
        [FieldOffset(476)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD20;
        [FieldOffset(480)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD21;
        [FieldOffset(484)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD22;
        [FieldOffset(488)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD23;
        [FieldOffset(492)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD24;
        [FieldOffset(496)] [MarshalAs(UnmanagedType.R4)]
        public float PosShuntSTD25;
        /// <summary>
        /// The NegShuntSTD run fills bytes 500 to 599, at 500 + (N - 1) * 4; NegShuntSTD13 is at
        /// 500 + 12 * 4 = 548, which is 300 past NegShuntAve13 at 248.
        /// </summary>
        [FieldOffset(500)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD01;
        [FieldOffset(504)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD02;
        [FieldOffset(508)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD03;
        [FieldOffset(512)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD04;
        [FieldOffset(516)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD05;
        [FieldOffset(520)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD06;
        [FieldOffset(524)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD07;
        [FieldOffset(528)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD08;
        [FieldOffset(532)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD09;
        [FieldOffset(536)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD10;
        [FieldOffset(540)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD11;
        [FieldOffset(544)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD12;
        [FieldOffset(548)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD13;
        [FieldOffset(552)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD14;
        [FieldOffset(556)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD15;
        [FieldOffset(560)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD16;
        [FieldOffset(564)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD17;
        [FieldOffset(568)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD18;
        [FieldOffset(572)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD19;
        [FieldOffset(576)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD20;
        [FieldOffset(580)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD21;
        [FieldOffset(584)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD22;
        [FieldOffset(588)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD23;
        [FieldOffset(592)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD24;
        /// <summary>
        /// NegShuntSTD25 at 596 is the 150th float and ends at byte 599, so the six runs of 25 take
        /// exactly 150 * 4 = 600 bytes before the calibration values begin.
        /// </summary>
        [FieldOffset(596)] [MarshalAs(UnmanagedType.R4)]
        public float NegShuntSTD25;
        /// <summary>
        /// Three standalone floats follow the runs, at 600, 604 and 608, covering bytes 600 to 611.
        /// They are the last float fields; everything from 612 onward is integer.
        /// </summary>
        [FieldOffset(600)] [MarshalAs(UnmanagedType.R4)]
        public float XAccelCalibration;
        [FieldOffset(604)] [MarshalAs(UnmanagedType.R4)]
        public float YAccelCalibration;
        [FieldOffset(608)] [MarshalAs(UnmanagedType.R4)]
        public float ZAccelCalibration;
        /// <summary>
        /// The integer block starts at 612 and holds six I4 fields, which are 4-byte signed
        /// two's-complement values, so each covers -2147483648 to 2147483647. This type does no
        /// byte-order conversion for these or the float fields, so any bytes mapped onto it are
        /// read in the host machine's byte order.
        /// </summary>
        [FieldOffset(612)] [MarshalAs(UnmanagedType.I4)]
        public int SA_ID;
        [FieldOffset(616)] [MarshalAs(UnmanagedType.I4)]
        public int HED_ID;
        /// <summary>
        /// SA_Config sits at 620, the third integer, between HED_ID at 616 and IWS_Cal_Number at
        /// 624; like the other integers it is an ordinary int with no bit-field layout declared
        /// here.
        /// </summary>
        [FieldOffset(620)] [MarshalAs(UnmanagedType.I4)]
        public int SA_Config;
        [FieldOffset(624)] [MarshalAs(UnmanagedType.I4)]
        public int IWS_Cal_Number;
        [FieldOffset(628)] [MarshalAs(UnmanagedType.I4)]
        public int IWS_Physical_Info;
        /// <summary>
        /// IWS_ID is the last field, at 632 to 635, and fixes the struct's end at byte 636; any
        /// field appended after it would need offset 636.
        /// </summary>
        [FieldOffset(632)] [MarshalAs(UnmanagedType.I4)]
        public int IWS_ID;
    };
}
