/*
 * Plain field holders for parsed server replies, filled by the ByteUtilities converters. The list
 * classes create their lists empty, so parsers add entries without allocating them. Count fields
 * carry the number read from the wire and match the list length only once parsing finishes.
 */
using System;
using System.Collections.Generic;


namespace LABViewTCP
{
    public class ServerStatusStruct
    {
        public bool LastMessageReceivedOK;
        public bool Connected;
        public bool Acquiring;
        public bool Logging;
        public UInt16 CPULoad_0;
        public UInt16 CPULoad_1;
        public UInt16 PrimaryDiskSpaceFree;
        public UInt16 USBDiskSpaceFree;
    }

    public class ServerReplyStruct
    {
        public bool isOK;
        public Int32 code;
        public string message;
    }

    public class ServerPropertiesStruct
    {
        public string Name;
        public string FirmwareVersion;
        public string TTCIPVersion;
    }

    public class ModulePropertiesListStruct
    {
        public Int32 NumberModules;
        public List<ModulePropertiesStruct> Module = new List<ModulePropertiesStruct>();
    }

    public class ModulePropertiesStruct
    {
        public bool IsPresent;
        public string Name;
        public string Manufacturer;
        public string Model;
        public string Serial;
        /// <summary>
        /// These two slot numbers come from the module's index during parsing: the first is
        /// one-based and the second zero-based.
        /// </summary>
        public Int32 ZENVERIXReferenceSlotNumber;
        public Int32 NIReferenceSlotNumber;
        public UInt16 CustomAccessory;
    }

    public class IWSStatusScanListStruct
    {
        public Int32 NumberOfScans;
        public List<IWSStatusScanStruct> Scan = new List<IWSStatusScanStruct>();
    }

    public class IWSStatusScanStruct
    {
        public List<UInt16> StatusScanData = new List<ushort>();
    }
}
