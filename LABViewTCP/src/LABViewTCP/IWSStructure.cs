/*
 * Holds internal state as fields only, with no behaviour: unmanaged pointers, lengths, and start
 * and end addresses for a data buffer and a GPS buffer, separate read and write positions for
 * each, scan rate and scans per stream, an address string, a BackgroundWorker and two flags.
 */
using System;
using System.ComponentModel;

namespace LABViewTCP
{
    public class IWSStructure
    {
        internal IntPtr _dataBufferPointer;
        internal int _dataBufferLength;
        internal double _ScanRate;
        internal int _ScansPerStream;
        internal IntPtr _dataBufferInitial;
        internal IntPtr _dataBufferEnd;
        internal IntPtr _gpsBufferPointer;
        internal int _gpsBufferLength;
        internal IntPtr _gpsBufferInitial;
        internal IntPtr _gpsBufferEnd;
        internal string _cRIOIPAddress;
        internal int _dataReadLocation;
        internal int _dataWriteLocation;
        internal int _gpsReadLocation;
        internal int _gpsWriteLocation;
        internal BackgroundWorker _dataReaderWorker;
        internal bool _sendGPSData;
        internal bool DebugVersion;
    }
}
