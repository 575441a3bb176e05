using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;

using System.Reflection;
using System.Runtime.InteropServices;

using System.Net.Sockets;
using System.ComponentModel;

namespace LABViewTCP
{
    /// <summary>
    /// All members are static, so a process holds one session at a time; a new connect call
    /// replaces _theInstance and closes the previous TcpClient, after which nothing of the earlier
    /// session is reachable from this class.
    /// </summary>
    public class Holdings
    {
        //-------------------------------

        //this is a special thing for 
        //a single object
        //8/15/16
        public static IWSStructure _theInstance;
        //
        //---------------------------------



        #region Return Types and And Enumerations
        //Added on 8/15/16
        //because of issues with passing arrays
        //back to LabView as void pointers
        //
        //do this using a global variable
        //when we build the IWSStructure class
        //and then have the global variable
        //point to this object
        //
        //if we open a new cRIO connection
        //then we should kill the old IWSStructure
        //and replace it with a new one
        #endregion

        #region Variables to control behavior
        internal const int
            VALID_RETURN = 0,
            ERROR_RETURN = -1;
        //
        //-------------------------------------
        #endregion

        #region Connection Functions

        /// <summary>
        /// Start the System.  Gets a buffer array and size of that array and passes back to LabVIEW a reference to the global bufferarray object
        /// </summary>
        /// <param name="cRIOIP"></param>
        /// <param name="debugVersion"></param>
        /// <param name="Buffer_Length"></param>
        /// <param name="Buffer_Array"></param>
        /// <returns>0=valid -1=error</returns>
        public static int niConnect_(string cRIOIP,
                                     [MarshalAs(UnmanagedType.I4)]
                                     ref int debugVersion,
                                     [MarshalAs(UnmanagedType.I4)]
                                     ref int Buffer_Length,
                                     [MarshalAs(UnmanagedType.I4)]
                                     ref int Buffer_Array)
        {
            // Builds a new data-only session. The new IWSStructure replaces any earlier one before
            // the socket is opened, so if the TCP connect throws, _theInstance already describes
            // the new buffers while CommandsToServer.CRIO still refers to the old, closed client.
            // Any exception in this block, including one from the log write, is returned as
            // ERROR_RETURN.
            try
            {
                // Passing DateTime.Now makes the logged elapsed time close to zero, so this entry
                // works as a time marker in the log rather than a measurement.
                WriteTimeToFile("InitSystem", DateTime.Now);
                // A fresh object is created on every connect, so read positions, write positions
                // and settings from a previous session are dropped.
                _theInstance = new IWSStructure();
                //#
                if (debugVersion == 0)
                { _theInstance.DebugVersion = false; }
                else { _theInstance.DebugVersion = true; }

                // Buffer_Array carries the buffer address from LabVIEW as a 32-bit integer;
                // wrapping it in an IntPtr gives the start address that the pointer and end fields
                // below are derived from.
                _theInstance._dataBufferInitial =
                                          new IntPtr(Buffer_Array);
                _theInstance._dataBufferLength = Buffer_Length;
                _theInstance._dataBufferPointer =
                                   _theInstance._dataBufferInitial;
                // The end address is in bytes with 4 bytes per data value, so a length of 1000
                // values puts the end 4000 bytes past the start. _dataBufferLength itself stays a
                // count of values, the unit the read and write positions use.
                _theInstance._dataBufferEnd = 
                                   _theInstance._dataBufferInitial 
                                   + Buffer_Length * 4;
                // The write position starts at 0; in this file it is only ever reset, and
                // NumberOfValidValuesData compares it against _dataReadLocation.
                _theInstance._dataWriteLocation = 0;

                _theInstance._cRIOIPAddress = cRIOIP;

                // With GPS sending off, none of the GPS buffer fields are set by this method.
                _theInstance._sendGPSData = false;

                // Cancellation support must be on because niStopAcquisition_ calls CancelAsync,
                // which throws InvalidOperationException on a BackgroundWorker that does not
                // support it.
                _theInstance._dataReaderWorker = new BackgroundWorker()
                { WorkerSupportsCancellation = true };
                // The worker body and its completion handler live in Workers; the worker is only
                // started later, by niStartAcquisition_.
                _theInstance._dataReaderWorker.DoWork +=
                    new DoWorkEventHandler(Workers._dataReaderWorker_DoWork);
                _theInstance._dataReaderWorker.RunWorkerCompleted +=
                    new RunWorkerCompletedEventHandler(
                            Workers._dataReaderWorker_RunWorkerCompleted);

                DateTime Before = DateTime.Now;
                // The counter restarts at 0 for each new connection; every command call passes
                // TransmissionCount++, so the first command after connecting sends 0, the next 1,
                // and so on.
                CommandsToServer.TransmissionCount = 0;
                // Closing an older client first keeps a single socket per process when LabVIEW
                // reconnects without calling niDisconnectFromServer_.
                if (CommandsToServer.CRIO != null) CommandsToServer.CRIO.Close();
                // The TcpClient constructor connects synchronously to port 51233 at the given
                // address and throws SocketException if it cannot, which the catch turns into
                // ERROR_RETURN.
                CommandsToServer.CRIO = new TcpClient(cRIOIP, 51233);
                // The stream is stored on its own because every command helper takes the stream as
                // its first argument rather than the client.
                CommandsToServer.CRIOStream = CommandsToServer.CRIO.GetStream();
                return VALID_RETURN;
            }
            catch
            {
	            // Every exception type is swallowed here and nothing is logged, so LabVIEW sees
	            // only -1.
	            return ERROR_RETURN;
            }
        }
        /// <summary>
        /// Start the System.  Gets a buffer array and size of that array and passes back to LabVIEW a reference to 
        /// the global bufferarray object
        /// Adds the GPS information to that, setting up a buffer array for that too
        /// </summary>
        /// <param name="cRIOIP"></param>
        /// <param name="debugVersion"></param>
        /// <param name="dataBufferLength"></param>
        /// <param name="dataBufferArray"></param>
        /// <param name="gpsBufferLength"></param>
        /// <param name="gpsBufferArray"></param>
        /// <returns>0=valid -1=error</returns>
        public static int niConnectWithGPS_(string cRIOIP,
                                     [MarshalAs(UnmanagedType.I4)]
                                     ref int debugVersion,
                                     [MarshalAs(UnmanagedType.I4)]
                                     ref int dataBufferLength,
                                     [MarshalAs(UnmanagedType.I4)]
                                     ref int dataBufferArray,
                                     [MarshalAs(UnmanagedType.I4)]
                                     ref int gpsBufferLength,
                                     [MarshalAs(UnmanagedType.I4)]
                                     ref int gpsBufferArray)
        {
            // Does the same setup as the data-only connect, plus a second ring buffer of 8-byte
            // GPS values, _sendGPSData set to true and _ScansPerStream preset to 1000;
            // niSetupUpdate_ later overwrites _ScansPerStream from the scan rate read from its
            // file.
            try
            {
                WriteTimeToFile("InitSystemWithGPS", DateTime.Now);
                _theInstance = new IWSStructure();
                //#
                if (debugVersion == 0)
                { _theInstance.DebugVersion = false; }
                else { _theInstance.DebugVersion = true; }

                _theInstance._dataBufferInitial =
                                new IntPtr(dataBufferArray);
                _theInstance._dataBufferLength = dataBufferLength;
                _theInstance._dataBufferPointer =
                                _theInstance._dataBufferInitial;
                // Data values are again counted as 4 bytes each, so a length of 500 places the end
                // 2000 bytes past the start.
                _theInstance._dataBufferEnd =
                                _theInstance._dataBufferInitial 
                                + dataBufferLength * 4; //<<FLOAT
                _theInstance._dataWriteLocation = 0;

                _theInstance._gpsBufferInitial =
                                new IntPtr(gpsBufferArray);
                _theInstance._gpsBufferLength = gpsBufferLength;
                _theInstance._gpsBufferPointer =
                                _theInstance._gpsBufferInitial;
                // GPS values take 8 bytes each, so 100 GPS values place the end 800 bytes past the
                // start; _gpsBufferLength, like the data length, stays a count of values.
                _theInstance._gpsBufferEnd =
                                _theInstance._gpsBufferInitial 
                                + gpsBufferLength * 8; //<<DOUBLE
                // The GPS write position starts at 0 and is what NumberOfValidValuesGPS measures
                // against _gpsReadLocation.
                _theInstance._gpsWriteLocation = 0;

                _theInstance._cRIOIPAddress = cRIOIP;

                _theInstance._sendGPSData = true;
                _theInstance._ScansPerStream = 1000;

                _theInstance._dataReaderWorker = new BackgroundWorker()
                { WorkerSupportsCancellation = true };
                _theInstance._dataReaderWorker.DoWork +=
                    new DoWorkEventHandler(Workers._dataReaderWorker_DoWork);
                _theInstance._dataReaderWorker.RunWorkerCompleted +=
                    new RunWorkerCompletedEventHandler(
                            Workers._dataReaderWorker_RunWorkerCompleted);

                DateTime Before = DateTime.Now;
                // Same counter reset and socket replacement as in the data-only connect, with the
                // same failure behaviour.
                CommandsToServer.TransmissionCount = 0;
                if (CommandsToServer.CRIO != null) CommandsToServer.CRIO.Close();
                CommandsToServer.CRIO = new TcpClient(cRIOIP, 51233);
                CommandsToServer.CRIOStream = CommandsToServer.CRIO.GetStream();
                return VALID_RETURN;
            }
            catch
            {
                return ERROR_RETURN;
            }
        }
        /// <summary>
        /// Runs a handshake on the socket a connect overload opened. It verifies the link, sends a
        /// stop-streaming command in case an earlier session left the server streaming, then reads
        /// the server status and, if it still reports acquiring, stops acquisition and reads the
        /// status again. The return value comes only from the verification reply, and the method
        /// uses three or five transmission numbers depending on that status.
        /// </summary>
        public static int niConnect_()
        {
            // This log call sits before the try, so a failure to open the log file reaches the
            // caller as an exception instead of ERROR_RETURN.
            WriteTimeToFile("Connect", DateTime.Now);
            try
            {
                // Post-increment passes the current count and then advances it, so the three calls
                // in this method send consecutive numbers.
                bool ConnectionOK = CommandsToServer.VerifyConnectionCommand(
                                        CommandsToServer.CRIOStream,
                                        CommandsToServer.TransmissionCount++);
                //Stop - just in case
                CommandsToServer.StopStreamingCommand(
                                CommandsToServer.CRIOStream,
                                CommandsToServer.TransmissionCount++);
                //check to make sure it's OFF
                ServerStatusStruct ACQstatus = 
                    CommandsToServer.RequestServerStatusCommand(
                                CommandsToServer.CRIOStream,
                                CommandsToServer.TransmissionCount++);
                // Acquiring is the only status field read; the extra stop and status request
                // happen only when it is true.
                if (ACQstatus.Acquiring)
                {//now the ACQ system is acting up
                    ServerReplyStruct Reply = 
                                    CommandsToServer.StopAcquisitionCommand(
                                      CommandsToServer.CRIOStream,
                                      CommandsToServer.TransmissionCount++);
                    // newSt is not read afterwards, but the request still consumes one
                    // transmission number.
                    ServerStatusStruct newSt
                         = CommandsToServer.RequestServerStatusCommand(
                             CommandsToServer.CRIOStream,
                             CommandsToServer.TransmissionCount++);
                }
                if (ConnectionOK)
                {//conn is OK
                    return VALID_RETURN;
                }
                return ERROR_RETURN;
            }
            catch
            {
                return ERROR_RETURN;
            }
        }
        /// <summary>
        /// Gets the List of Channels and later filters that list down into a boiled down list which is written to the dAQSetupFile
        /// </summary>
        /// <param name="dAQSetupFile"></param>
        /// <example>  I am creating the file like this(LabView):  C:\Temp\AllAnalogChannelList.txt </example>
        /// <returns>0=valid -1=error</returns>
        public static int niSetupRequest_(string dAQSetupFile)
        {
            // Asks the cRIO for its full analog channel list, keeps it in CommandsToServer.Current
            // for niSetupUpdate_ to edit, and writes a text file for LabVIEW. Line one is the
            // channel count, line two the scan rate held in _theInstance, then one line per
            // channel as name;;True or name;;False. Two channels would give 2, the scan rate,
            // Ch1;;True, Ch2;;False.
            DateTime Before = DateTime.Now;
            try
            {
                //write the NEW DAQ setup file.
                CommandsToServer.Current = CommandsToServer.GetAnalogChannelListCommand(
                                            CommandsToServer.CRIOStream,
                                            CommandsToServer.TransmissionCount++);
                // Before is taken just ahead of the request, so the logged time covers only the
                // channel-list command.
                WriteTimeToFile("GetChannels", Before);
                List<string> TreeViewBoiledDown = new List<string>();
                // Groups are flattened in order, so the file lists channels group by group in the
                // order the server returned them.
                foreach (Group G in CommandsToServer.Current.Group)
                {
                    foreach (Channel C in G.Channel)
                    {
                        // Name and enabled flag are joined with a double semicolon; bool.ToString
                        // yields True or False.
                        TreeViewBoiledDown.Add(
                                C.Name + ";;" + C.IsEnabled.ToString());
                    }
                }
                // WriteAllText creates or overwrites the file, so each call starts a new file with
                // the count line and the two appends below add to that same file.
                System.IO.File.WriteAllText(dAQSetupFile,
                    Convert.ToString(TreeViewBoiledDown.Count())+"\r\n");
                // This needs _theInstance from a connect call; before any connect the static field
                // is null, the access throws, and the method returns ERROR_RETURN. In this file
                // _ScanRate is only assigned by niSetupUpdate_.
                System.IO.File.AppendAllText(dAQSetupFile,
                    Convert.ToString(_theInstance._ScanRate)+"\r\n");
                // AppendAllLines ends every name line with a newline, which on Windows matches the
                // \r\n written after the first two lines.
                System.IO.File.AppendAllLines(dAQSetupFile, TreeViewBoiledDown);
                return VALID_RETURN;
            }
            catch
            {
                return ERROR_RETURN;
            }
        }
        /// <summary>
        /// Reads an ASCII file of information describing the DAQ setup (from LabVIEW)
        ///  and rectifies that information with the cRIO's knowledge of that board.
        /// </summary>
        /// <param name="dAQSetupFile"></param>
        /// <example>  I am reading the file like this(LabVIEW):  C:\Temp\VerifiedChannelList.txt  </example>
        /// <returns>0=valid -1=error</returns>
        public static int niSetupUpdate_(string dAQSetupFile)
        {
            // Reads back the file LabVIEW wrote: line one says how many channel names follow, line
            // two holds the scan rate, and lines three onward name the channels to enable. It
            // disables every channel in CommandsToServer.Current, enables the listed ones, counts
            // them in NumberChannelsStreaming, then sends the acquisition properties and the
            // channel list to the cRIO. Current must come from niSetupRequest_; a parse error, a
            // missing line or a null Current ends in the catch.
            DateTime Before = DateTime.Now;
            try
            {
                string[] LinesFromFile = 
                    System.IO.File.ReadAllLines(dAQSetupFile);
                // The count is used as given; if it exceeds the number of name lines,
                // LinesFromFile[i + 2] throws IndexOutOfRangeException partway through, after some
                // channels have already been enabled, and the method returns ERROR_RETURN.
                int NumberChannelsInFile =
                    Convert.ToInt32(LinesFromFile[0]);
                _theInstance._ScanRate = 
                    Convert.ToDouble(LinesFromFile[1]);
                // Scans per stream is a third of the scan rate, rounded by Convert.ToInt32 to the
                // nearest integer with ties to even: a rate of 1000 gives 333.33 and so 333, and a
                // rate of 10 gives 3.33 and so 3.
                _theInstance._ScansPerStream =
                    Convert.ToInt32(_theInstance._ScanRate / 3);
                
                // Logs the file path, the count from the file, the server's channel count and the
                // scan rate, separated by semicolons, which allows the two counts to be compared
                // in the log.
                WriteStringToFile("File: " + dAQSetupFile + ";"
                                + NumberChannelsInFile.ToString() + ";" 
                                + CommandsToServer.Current.NumberChannels.ToString() + ";"
                                + _theInstance._ScanRate.ToString());
                
                //turn them all off
                foreach (Group G in CommandsToServer.Current.Group)
                {
                    // Clearing every flag first means that any channel not named in the file ends
                    // up disabled.
                    foreach (Channel C in G.Channel)
                    {
                        C.IsEnabled = false;
                    }
                }
                // The streaming count restarts at 0 and is rebuilt only from the matches below.
                CommandsToServer.Current.NumberChannelsStreaming = 0;
                // Each name in the file is searched across every group. Names are trimmed on both
                // sides before the comparison, which is case sensitive.
                for (int i = 0; i < NumberChannelsInFile; i++)
                {
                    foreach (Group G in CommandsToServer.Current.Group)
                    {
                        foreach (Channel C in G.Channel)
                        {
                            // Index i + 2 skips the count and scan-rate lines, so the first name
                            // is LinesFromFile[2].
                            if (LinesFromFile[i+2].Trim() == C.Name.Trim())
                            {
                                CommandsToServer.Current.NumberChannelsStreaming++;
                                C.IsEnabled = true;
                                // break leaves only the channel loop of the current group, so a
                                // name found in two groups enables both and adds two to the count.
                                // A name listed twice in the file also adds two, and a name that
                                // matches nothing adds nothing.
                                break;
                            }
                        }
                    }
                }
                //Now write this stuff to the cRIO
                ServerReplyStruct Reply =
                        CommandsToServer.SetAnalogAcquisitionPropertiesCommand(
                            CommandsToServer.CRIOStream,
                            CommandsToServer.TransmissionCount++);
                // The acquisition properties are sent before the channel list, and neither reply
                // is examined before VALID_RETURN. Current has been edited in place by this point.
                ServerReplyStruct ReplyChan =
                        CommandsToServer.SetAnalogChannelListCommand(
                            CommandsToServer.CRIOStream,
                            CommandsToServer.TransmissionCount++);
                // Timed from method entry, so this entry covers file reading, matching and both
                // server commands.
                WriteTimeToFile("ChannelSetup", Before);
                return VALID_RETURN;
            }
            catch (Exception Oops)
            {
                // Only the stack trace goes to the log, not the exception type or message.
                WriteStringToFile(Oops.StackTrace);
                return ERROR_RETURN;
            }
        }
        /// <summary>
        /// Returns the buffer starting read location to LabVIEW for the DATA buffer
        /// </summary>
        /// <param name="startLocation"></param>
        /// <param name="numberOfValues"></param>
        /// <returns>0=valid -1=error</returns>
        public static int niBufLevelData_(
                                    [MarshalAs(UnmanagedType.I4)]
                                    ref int startLocation,
                                    [MarshalAs(UnmanagedType.I4)]
                                    ref int numberOfValues)
        {
            //Bring this out to fix the NI code
            if (_theInstance != null)
            {
                // Gives LabVIEW the index where unread data starts and how many values are unread.
                // Both are counts of values, not byte offsets, and the count follows the
                // wrap-around rule in NumberOfValidValuesData.
                startLocation = BufferStartReadLocationData;
                numberOfValues = NumberOfValidValuesData;
                return VALID_RETURN;
            }
            else { return ERROR_RETURN; }
        }
        /// <summary>
        /// Returns the buffer starting read location to LabVIEW for the GPS buffer
        /// </summary>
        /// <param name="startLocation"></param>
        /// <param name="numberOfValues"></param>
        /// <returns>0=valid -1=error</returns>
        public static int niBufLevelGPS_(
                                    [MarshalAs(UnmanagedType.I4)]
                                    ref int startLocation,
                                    [MarshalAs(UnmanagedType.I4)]
                                    ref int numberOfValues)
        {
            //Bring this out to fix the NI code
            if (_theInstance != null)
            {
                // Same as the data version, but for the GPS ring. After a data-only connect this
                // file does not set any GPS field, so the values returned are those the new
                // IWSStructure starts with.
                startLocation = BufferStartReadLocationGPS;
                numberOfValues = NumberOfValidValuesGPS;
                return VALID_RETURN;
            }
            else { return ERROR_RETURN; }
        }
        /// <summary>
        /// Updates the DATA buffer read location and keeps things looping correctly
        /// </summary>
        /// <param name="releaseCount"></param>
        /// <returns>0=valid -1=error</returns>
        public static int niReleaseData_(
                                    [MarshalAs(UnmanagedType.I4)]
                                    ref int releaseCount)
        {
            // Advances the data read position by the number of values LabVIEW has consumed,
            // wrapping once around the ring. For example, with length 1000, read position 900 and
            // a release of 150, the sum of 1050 is above 1000 and becomes 50.
            if (_theInstance != null)
            {
                try
                {
                    _theInstance._dataReadLocation += releaseCount;
                    //HERE IS THE VITAL LOOP
                    if (_theInstance._dataReadLocation >
                        _theInstance._dataBufferLength)
                    {
                        // Only one buffer length is subtracted, so a release larger than a full
                        // buffer leaves the position beyond the length. A negative release count
                        // is not rejected.
                        _theInstance._dataReadLocation -=
                            _theInstance._dataBufferLength;
                    }
                    //'HERE IS THE END OF THE VITAL LOOP
                    return VALID_RETURN;
                }
                catch
                {
                    return ERROR_RETURN;
                }
            }
            else { return ERROR_RETURN; }
        }
        /// <summary>
        /// Updates the GPS buffer read location and keeps things looping correctly
        /// </summary>
        /// <param name="releaseCount"></param>
        /// <returns>0=valid -1=error</returns>
        public static int niReleaseGPS_(
                                    [MarshalAs(UnmanagedType.I4)]
                                    ref int releaseCount)
        {
            // Same ring arithmetic as niReleaseData_, on the GPS position and length: with length
            // 200, position 180 and a release of 40, the sum of 220 becomes 20.
            if (_theInstance != null)
            {
                try
                {
                    _theInstance._gpsReadLocation += releaseCount;
                    //HERE IS THE VITAL LOOP
                    if (_theInstance._gpsReadLocation >
                        _theInstance._gpsBufferLength)
                    {
                        _theInstance._gpsReadLocation -=
                            _theInstance._gpsBufferLength;
                    }
                    //'HERE IS THE END OF THE VITAL LOOP
                    return VALID_RETURN;
                }
                catch
                {
                    return ERROR_RETURN;
                }
            }
            else { return ERROR_RETURN; }
        }
        /// <summary>
        /// Start the system = resets the buffer read locations to 0 and starts the DAQ and buffer filler
        /// </summary>
        /// <returns>0=valid -1=error</returns>
        public static int niStartAcquisition_()
        {
            // Resets both read positions, tells the cRIO to acquire continuously, logs whether the
            // status then reports acquiring, sends start-streaming, and only then starts the
            // reader worker. If the worker is still running, RunWorkerAsync throws
            // InvalidOperationException and the method returns ERROR_RETURN after the streaming
            // command has already been sent.
            if (_theInstance != null)
            {
                try
                {
                    // Only the read positions are reset here; the write positions keep whatever
                    // values they last had.
                    _theInstance._dataReadLocation = 0;
                    _theInstance._gpsReadLocation = 0;


                    DateTime Before = DateTime.Now;
                    ServerReplyStruct Reply =
                            CommandsToServer.ContinuousAcquisitionCommand(
                                CommandsToServer.CRIOStream,
                                CommandsToServer.TransmissionCount++);
                    ServerStatusStruct ACQstatus =
                        CommandsToServer.RequestServerStatusCommand(
                                CommandsToServer.CRIOStream,
                                CommandsToServer.TransmissionCount++);
                    // The status flag is appended to the label, so the line reads for example
                    // Start Streaming-True: followed by the elapsed seconds.
                    WriteTimeToFile("Start Streaming-" + ACQstatus.Acquiring.ToString(), Before);
                    CommandsToServer.StartStreamingCommand(
                                CommandsToServer.CRIOStream,
                                CommandsToServer.TransmissionCount++);
                    // The worker starts only after start-streaming has been sent on the shared
                    // stream.
                    _theInstance._dataReaderWorker.RunWorkerAsync();
                    // This second entry is measured from the same Before, so it includes the time
                    // of the first entry plus the streaming command.
                    WriteTimeToFile("Start Streaming", Before);
                    return VALID_RETURN;
                }
                catch
                {
                    return ERROR_RETURN;
                }
            }
            else { return ERROR_RETURN; }
        }

        /// <summary>
        /// Stop the system=reset the buffer read locations to 0
        /// </summary>
        /// <param name="virtualcDAQ"></param>
        /// <returns>0 = valid -1=error</returns>
        public static int niStopAcquisition_(bool virtualcDAQ)
        {
            // Requests cancellation of the worker, resets both read positions, sends
            // stop-streaming, then sleeps in 10 ms steps until the worker is no longer busy. The
            // wait has no limit, so the call returns only once the worker has finished; if the
            // worker was never started, IsBusy is false and the loop is skipped.
            if (_theInstance != null)
            {
                try
                {
                    // CancelAsync only sets CancellationPending, and the worker's own code has to
                    // observe it. The IsBusy wait below is what holds this call until the worker
                    // has ended.
                    _theInstance._dataReaderWorker.CancelAsync();
                    _theInstance._gpsReadLocation = 0;
                    _theInstance._dataReadLocation = 0;
                    CommandsToServer.StopStreamingCommand(
                                CommandsToServer.CRIOStream,
                                CommandsToServer.TransmissionCount++);
                    //the reader ends at the server's reply to the stop
                    while (_theInstance._dataReaderWorker.IsBusy)
                    { System.Threading.Thread.Sleep(10); }
                    return VALID_RETURN;
                }
                catch
                {
                    return ERROR_RETURN;
                }
            }
            else { return ERROR_RETURN; }
        }

        #endregion
        #region IWS Functions
        /// <summary>
        /// This function conducts all of the "Status Scan Mode" commands required to populate the shunt and 
        /// acclerometer values. The variables of interest are populated and returned by this function for LabView to do the rest.
        /// </summary>
        /// <param name="numberScans"></param>
        /// <param name="slotNumber"></param>
        /// <returns></returns>
        public static StatusScanResults niSpinAmpStatusScan_(
                                [MarshalAs(UnmanagedType.I4)] 
                                ref int numberScans,
                                [MarshalAs(UnmanagedType.I4)] 
                                ref int slotNumber)
        {
            // Requests numberScans status scans from the given slot and turns them into a CSV file
            // and a StatusScanResults value. Words 0 to 74 of each scan form three banks of 25
            // channels labelled Zero, Pos and Neg; each channel gets one CSV row plus a mean and
            // standard deviation. Words 75 to 80, taken from the first scan only, become the
            // accelerometer, ID, configuration and calibration fields. With no try block, a
            // failing command, a zero scan count or fewer scans than requested reaches the caller
            // as an exception.
            IWSStatusScanListStruct Scans =
                CommandsToServer.IWSStatusCommand(
                                        CommandsToServer.CRIOStream,
                                        CommandsToServer.TransmissionCount++,
                                        slotNumber, numberScans);
            StatusScanResults results = new StatusScanResults();
            bool CreateStatusScanFile = true;
            StringBuilder FileToWrite = new StringBuilder();
            // The header has one Value column per scan: three scans give Channel #, Action,Value
            // 1,Value 2,Value 3.
            string Headers = "Channel #, Action";
            for (int i = 0; i < numberScans; i++)
            {
                Headers += ",Value "+Convert.ToString(i+1);
            }
            FileToWrite.AppendLine(Headers);
            // One count equals 10 divided by 2^16, about 0.000152588, and is applied to signed
            // 16-bit counts below.
            double TenVolts = 10 / Math.Pow(2, 16);
            // chan runs from 1 to 75 and reads StatusScanData[chan - 1], which covers words 0 to
            // 74.
            for (int chan = 1; chan < 76; chan++)
            {
                // Maps each bank back to 1 to 25: chan 27 gives 2 and is labelled Pos, while chan
                // 50 gives 0, which is replaced by 25.
                int tempchan = chan % 25;
                if (tempchan == 0)
                { tempchan = 25; }
                string VarsToWrite = Convert.ToString(tempchan);
                // Channels 1 to 25 are labelled Zero, 26 to 50 Pos and 51 to 75 Neg. Because chan
                // never exceeds 75, every row gets exactly one label.
                if (chan <= 25) { VarsToWrite = VarsToWrite+",Zero"; }
                else if (chan <= 50) { VarsToWrite = VarsToWrite+",Pos"; }
                else if (chan <= 75) { VarsToWrite = VarsToWrite+",Neg"; }
                // The array has one entry per scan; with 0 scans the row has no values and the
                // later Average call on the empty array throws InvalidOperationException.
                float[] TempVals = new float[numberScans];
                for (int s = 0; s < numberScans; s++)
                {
                    ushort val = Scans.Scan[s].StatusScanData[chan - 1];
                    // Channels 25, 50 and 75, the last of each bank, go through
                    // ByteUtilities.ConvertBitsToEncoderDegrees instead of the voltage scaling.
                    if (chan % 25 == 0)
                    {
                        TempVals[s] = Convert.ToSingle(
                            ByteUtilities.ConvertBitsToEncoderDegrees(val));
                    }
                    else
                    {
                        // Other words are read as two's-complement 16-bit values, scaled and
                        // negated: 1000 gives -(1000 x 0.000152588), about -0.1526, and 65535
                        // counts as -1, giving about +0.000152588.
                        if (val < 32768)
                        {
                            TempVals[s] = -Convert.ToSingle(val * TenVolts);
                        }
                        else
                        {
                            TempVals[s] = -Convert.ToSingle(
                                (val - 65536) * TenVolts);
                        }
                    }
                    // Convert.ToString on a float formats with the current culture's decimal
                    // separator.
                    VarsToWrite = VarsToWrite + "," + Convert.ToString(TempVals[s]);
                }
                FileToWrite.AppendLine(VarsToWrite);
                //
                // {1:Zero, 2: Pos, 3: Neg}
                if (chan == 1)
                {
                    // The chain maps chan 1 to 25 onto the NoShunt fields 01 to 25, chan 26 to 50
                    // onto PosShunt 01 to 25, and chan 51 to 75 onto NegShunt 01 to 25. Each
                    // stores the float mean and the population standard deviation narrowed to
                    // float. Fields 25 of each bank hold converted encoder values rather than
                    // voltages.
                    results.NoShuntAve01 = TempVals.Average();
                    results.NoShuntSTD01 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 2)
                {
                    results.NoShuntAve02 = TempVals.Average();
                    results.NoShuntSTD02 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 3)
                {
                    results.NoShuntAve03 = TempVals.Average();
                    results.NoShuntSTD03 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 4)
                {
                    results.NoShuntAve04 = TempVals.Average();
                    results.NoShuntSTD04 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 5)
                {
                    results.NoShuntAve05 = TempVals.Average();
                    results.NoShuntSTD05 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 6)
                {
                    results.NoShuntAve06 = TempVals.Average();
                    results.NoShuntSTD06 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 7)
                {
                    results.NoShuntAve07 = TempVals.Average();
                    results.NoShuntSTD07 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 8)
                {
                    results.NoShuntAve08 = TempVals.Average();
                    results.NoShuntSTD08 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 9)
                {
                    results.NoShuntAve09 = TempVals.Average();
                    results.NoShuntSTD09 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 10)
                {
                    results.NoShuntAve10 = TempVals.Average();
                    results.NoShuntSTD10 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 11)
                {
                    results.NoShuntAve11 = TempVals.Average();
                    results.NoShuntSTD11 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 12)
                {
                    results.NoShuntAve12 = TempVals.Average();
                    results.NoShuntSTD12 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 13)
                {
                    results.NoShuntAve13 = TempVals.Average();
                    results.NoShuntSTD13 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 14)
                {
                    results.NoShuntAve14 = TempVals.Average();
                    results.NoShuntSTD14 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 15)
                {
                    results.NoShuntAve15 = TempVals.Average();
                    results.NoShuntSTD15 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 16)
                {
                    results.NoShuntAve16 = TempVals.Average();
                    results.NoShuntSTD16 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 17)
                {
                    results.NoShuntAve17 = TempVals.Average();
                    results.NoShuntSTD17 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 18)
                {
                    results.NoShuntAve18 = TempVals.Average();
                    results.NoShuntSTD18 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 19)
                {
                    results.NoShuntAve19 = TempVals.Average();
                    results.NoShuntSTD19 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 20)
                {
                    results.NoShuntAve20 = TempVals.Average();
                    results.NoShuntSTD20 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 21)
                {
                    results.NoShuntAve21 = TempVals.Average();
                    results.NoShuntSTD21 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 22)
                {
                    results.NoShuntAve22 = TempVals.Average();
                    results.NoShuntSTD22 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 23)
                {
                    results.NoShuntAve23 = TempVals.Average();
                    results.NoShuntSTD23 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 24)
                {
                    results.NoShuntAve24 = TempVals.Average();
                    results.NoShuntSTD24 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 25)
                {
                    results.NoShuntAve25 = TempVals.Average();
                    results.NoShuntSTD25 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 26)
                {
                    // PosShunt numbering restarts at 01 for chan 26, matching the tempchan value
                    // written in the CSV row.
                    results.PosShuntAve01 = TempVals.Average();
                    results.PosShuntSTD01 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 27)
                {
                    results.PosShuntAve02 = TempVals.Average();
                    results.PosShuntSTD02 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 28)
                {
                    results.PosShuntAve03 = TempVals.Average();
                    results.PosShuntSTD03 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 29)
                {
                    results.PosShuntAve04 = TempVals.Average();
                    results.PosShuntSTD04 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 30)
                {
                    results.PosShuntAve05 = TempVals.Average();
                    results.PosShuntSTD05 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 31)
                {
                    results.PosShuntAve06 = TempVals.Average();
                    results.PosShuntSTD06 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 32)
                {
                    results.PosShuntAve07 = TempVals.Average();
                    results.PosShuntSTD07 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 33)
                {
                    results.PosShuntAve08 = TempVals.Average();
                    results.PosShuntSTD08 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 34)
                {
                    results.PosShuntAve09 = TempVals.Average();
                    results.PosShuntSTD09 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 35)
                {
                    results.PosShuntAve10 = TempVals.Average();
                    results.PosShuntSTD10 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 36)
                {
                    results.PosShuntAve11 = TempVals.Average();
                    results.PosShuntSTD11 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 37)
                {
                    results.PosShuntAve12 = TempVals.Average();
                    results.PosShuntSTD12 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 38)
                {
                    results.PosShuntAve13 = TempVals.Average();
                    results.PosShuntSTD13 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 39)
                {
                    results.PosShuntAve14 = TempVals.Average();
                    results.PosShuntSTD14 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 40)
                {
                    results.PosShuntAve15 = TempVals.Average();
                    results.PosShuntSTD15 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 41)
                {
                    results.PosShuntAve16 = TempVals.Average();
                    results.PosShuntSTD16 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 42)
                {
                    results.PosShuntAve17 = TempVals.Average();
                    results.PosShuntSTD17 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 43)
                {
                    results.PosShuntAve18 = TempVals.Average();
                    results.PosShuntSTD18 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 44)
                {
                    results.PosShuntAve19 = TempVals.Average();
                    results.PosShuntSTD19 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 45)
                {
                    results.PosShuntAve20 = TempVals.Average();
                    results.PosShuntSTD20 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 46)
                {
                    results.PosShuntAve21 = TempVals.Average();
                    results.PosShuntSTD21 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 47)
                {
                    results.PosShuntAve22 = TempVals.Average();
                    results.PosShuntSTD22 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 48)
                {
                    results.PosShuntAve23 = TempVals.Average();
                    results.PosShuntSTD23 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 49)
                {
                    results.PosShuntAve24 = TempVals.Average();
                    results.PosShuntSTD24 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 50)
                {
                    results.PosShuntAve25 = TempVals.Average();
                    results.PosShuntSTD25 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 51)
                {
                    // NegShunt numbering restarts at 01 for chan 51, in the same way.
                    results.NegShuntAve01 = TempVals.Average();
                    results.NegShuntSTD01 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 52)
                {
                    results.NegShuntAve02 = TempVals.Average();
                    results.NegShuntSTD02 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 53)
                {
                    results.NegShuntAve03 = TempVals.Average();
                    results.NegShuntSTD03 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 54)
                {
                    results.NegShuntAve04 = TempVals.Average();
                    results.NegShuntSTD04 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 55)
                {
                    results.NegShuntAve05 = TempVals.Average();
                    results.NegShuntSTD05 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 56)
                {
                    results.NegShuntAve06 = TempVals.Average();
                    results.NegShuntSTD06 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 57)
                {
                    results.NegShuntAve07 = TempVals.Average();
                    results.NegShuntSTD07 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 58)
                {
                    results.NegShuntAve08 = TempVals.Average();
                    results.NegShuntSTD08 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 59)
                {
                    results.NegShuntAve09 = TempVals.Average();
                    results.NegShuntSTD09 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 60)
                {
                    results.NegShuntAve10 = TempVals.Average();
                    results.NegShuntSTD10 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 61)
                {
                    results.NegShuntAve11 = TempVals.Average();
                    results.NegShuntSTD11 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 62)
                {
                    results.NegShuntAve12 = TempVals.Average();
                    results.NegShuntSTD12 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 63)
                {
                    results.NegShuntAve13 = TempVals.Average();
                    results.NegShuntSTD13 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 64)
                {
                    results.NegShuntAve14 = TempVals.Average();
                    results.NegShuntSTD14 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 65)
                {
                    results.NegShuntAve15 = TempVals.Average();
                    results.NegShuntSTD15 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 66)
                {
                    results.NegShuntAve16 = TempVals.Average();
                    results.NegShuntSTD16 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 67)
                {
                    results.NegShuntAve17 = TempVals.Average();
                    results.NegShuntSTD17 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 68)
                {
                    results.NegShuntAve18 = TempVals.Average();
                    results.NegShuntSTD18 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 69)
                {
                    results.NegShuntAve19 = TempVals.Average();
                    results.NegShuntSTD19 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 70)
                {
                    results.NegShuntAve20 = TempVals.Average();
                    results.NegShuntSTD20 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 71)
                {
                    results.NegShuntAve21 = TempVals.Average();
                    results.NegShuntSTD21 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 72)
                {
                    results.NegShuntAve22 = TempVals.Average();
                    results.NegShuntSTD22 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 73)
                {
                    results.NegShuntAve23 = TempVals.Average();
                    results.NegShuntSTD23 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 74)
                {
                    results.NegShuntAve24 = TempVals.Average();
                    results.NegShuntSTD24 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
                else if (chan == 75)
                {
                    results.NegShuntAve25 = TempVals.Average();
                    results.NegShuntSTD25 = Convert.ToSingle(
                                    CalculateStandardDeviation(TempVals));
                }
            }
            // The flag is set to true above and never changed, so the CSV at
            // C:\Temp\ShuntCalResults.CSV is overwritten on every call. The folder must already
            // exist, or WriteAllText throws after all the results have been computed.
            if (CreateStatusScanFile)
            { System.IO.File.WriteAllText(@"C:\Temp\ShuntCalResults.CSV", FileToWrite.ToString()); }
            // Words 75, 76 and 77 each hold one accelerometer factor, decoded digit group by digit
            // group by GetAccelScaleFactor. Only scan 0 is used for these trailing words.
            results.XAccelCalibration =
                        GetAccelScaleFactor(Scans.Scan[0].StatusScanData[75]);
            results.YAccelCalibration =
                        GetAccelScaleFactor(Scans.Scan[0].StatusScanData[76]);
            results.ZAccelCalibration =
                        GetAccelScaleFactor(Scans.Scan[0].StatusScanData[77]);
            // Word 78 is shared: its high byte becomes SA_ID and its low byte becomes HED_ID. For
            // 40961, SA_ID is 160 and HED_ID is 1.
            results.SA_ID =
                        GetSAID(Scans.Scan[0].StatusScanData[78]);
            results.HED_ID =
                        GetHEDID(Scans.Scan[0].StatusScanData[78]);
            // Word 79 is passed through unchanged; niSpinAmpConfigChange_ returns the same word.
            results.SA_Config =
                        Scans.Scan[0].StatusScanData[79];
            // Word 80 is split into its top 3 bits (cal number), the next 2 bits (physical info)
            // and the low 11 bits (IWS ID). For 40961 these give 5, 0 and 1.
            results.IWS_Cal_Number =
                        GetIWSCalNumber(Scans.Scan[0].StatusScanData[80]);
            results.IWS_Physical_Info =
                        GetIWSPhysicalInfo(Scans.Scan[0].StatusScanData[80]);
            results.IWS_ID =
                        GetIWSID(Scans.Scan[0].StatusScanData[80]);
            return results;
        }
        /// <summary>
        /// Sends the mode command for a slot and, if the reply holds exactly one scan, returns that
        /// scan's word 79, the same word reported as SA_Config by the status scan. Any other scan
        /// count returns -999. With no try block, a failing command reaches the caller as an
        /// exception.
        /// </summary>
        public static int niSpinAmpConfigChange_(
                                [MarshalAs(UnmanagedType.I4)] ref int slotNumber)
        {
            IWSStatusScanListStruct Scans = 
                CommandsToServer.IWSModeCommand(
                                    CommandsToServer.CRIOStream,
                                    CommandsToServer.TransmissionCount++,
                                    slotNumber);

            // NumberOfScans is checked before Scan[0] is touched, so an empty reply returns -999
            // instead of throwing.
            if (Scans.NumberOfScans == 1)
                return Scans.Scan[0].StatusScanData[79];

            return -999;
        }
        #endregion
        #region file output functions
        /// <summary>
        /// Gets the list of properties from the cRIO such as number of modules, model, name, manufacturer, etc.
        /// </summary>
        /// <param name="filename">"E:/Temp/ModuleProperties.txt"</param>
        /// <returns>0=VALID</returns>
        public static int niGetModuleProperties_(string filename)
        {
            // Writes the module count on the first line, then eight lines per module in a fixed
            // order: present flag, custom accessory, manufacturer, model, name, the two slot
            // numbers and serial. Two modules therefore give 17 lines. The lines carry no labels,
            // so the LabVIEW reader has to use the same order. With no try block, the method
            // returns VALID_RETURN whenever it does not throw.
            ModulePropertiesListStruct ModuleList =
                 CommandsToServer.GetModulePropertiesListCommand(
                    CommandsToServer.CRIOStream,
                    CommandsToServer.TransmissionCount++);
            List<string> texter = new List<string>();
            texter.Add(Convert.ToString(ModuleList.NumberModules));
            // NumberModules bounds the loop, so Module must hold at least that many entries or the
            // indexer throws.
            for(int i=0;i<ModuleList.NumberModules;i++)
            {
                texter.Add(Convert.ToString(ModuleList.Module[i].IsPresent));
                texter.Add(Convert.ToString(ModuleList.Module[i].CustomAccessory));
                texter.Add(Convert.ToString(ModuleList.Module[i].Manufacturer));
                texter.Add(Convert.ToString(ModuleList.Module[i].Model));
                texter.Add(Convert.ToString(ModuleList.Module[i].Name));
                texter.Add(Convert.ToString(ModuleList.Module[i].ZENVERIXReferenceSlotNumber));
                texter.Add(Convert.ToString(ModuleList.Module[i].NIReferenceSlotNumber));
                texter.Add(Convert.ToString(ModuleList.Module[i].Serial));
            }
            // WriteAllLines replaces any existing file at that path.
            System.IO.File.WriteAllLines(filename, texter);

            return VALID_RETURN;
        }
        #endregion
        #region Disconnect Functions
        /// <summary>
        /// Exit the system gracefully (if possible)
        /// </summary>
        /// <returns>0 = valid 1=error</returns>
        public static int niDisconnectFromServer_()
        {
            // Sends the disconnect command, closes the client whether or not the reply is OK, and
            // returns 0 for an OK reply and 1 otherwise. If the send throws, the exception reaches
            // the caller and Close is not reached. _theInstance is left as it is.
            ServerReplyStruct Rep = 
                        CommandsToServer.DisconnectCommand(
                            CommandsToServer.CRIOStream,
                            CommandsToServer.TransmissionCount++);
            // Closing the TcpClient also closes the NetworkStream that GetStream returned, so any
            // later command needs a new connect call first.
            CommandsToServer.CRIO.Close();
            if (Rep.isOK)
                return VALID_RETURN;
            else
                return 1;
        }
        #endregion
        #region Local Support Functions
        /// <summary>
        /// Converts the 16 bit string into binary encoded variables
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static bool[] GetBitsOfUShort(ushort value)
        {
            // Returns the bits most significant first: index 0 is bit 15 and index 15 is bit 0.
            // Each step tests whether the remaining value reaches 2^(15 - i) and subtracts it if
            // so; for 40961 the hits are 32768, 8192 and 1, which set indices 0, 2 and 15. The
            // field extractors below rely on this order when they pick index ranges.
            bool[] returnVal = new bool[16];
            for (int i = 0; i < 16; i++)
            {
                if (value >= Math.Pow(2, 15 - i))
                {
                    // The subtraction runs only after the comparison has passed, so value never
                    // goes below zero, and each power of two up to 32768 converts to ushort
                    // exactly.
                    value -= Convert.ToUInt16(Math.Pow(2, 15 - i));
                    returnVal[i] = true;
                }
            }
            return returnVal;
        }
        /// <summary>
        /// Gets the IWSID - based off a 16 bit value
        /// </summary>
        /// <param name="value"></param>
        /// <returns>IWSID</returns>
        private static int GetIWSID(ushort value)
        {
            // Sums indices 5 to 15, which are the low 11 bits, giving 0 to 2047, the same as value
            // & 0x7FF. For 40961 only index 15 is set in that range, so the result is 1.
            bool[] bits = GetBitsOfUShort(value);
            int val = 0;
            for (int i = 5; i < 16; i++)
            {
                if (bits[i]) 
                { val += Convert.ToInt32(Math.Pow(2, 15 - i)); }
            }
            return val;
        }
        /// <summary>
        /// Gets IWS Physical Info 
        /// </summary>
        /// <param name="value"></param>
        /// <returns>2 bit value that should define whether the user has installed
        /// a base only, mid AND base, or base AND mid AND top ring</returns>
        private static int GetIWSPhysicalInfo(ushort value)
        {
            // Indices 3 and 4 weigh 2 and 1, so the result is bits 12 and 11 of the word, from 0
            // to 3, the same as (value >> 11) & 3; 6144 gives 3.
            bool[] bits = GetBitsOfUShort(value);
            int val = 0;
            for (int i = 3; i < 5; i++)
            {
                if (bits[i])
                { val += Convert.ToInt32(Math.Pow(2, 4 - i)); }
            }
            return val;
        }
        /// <summary>
        /// Gets IWS Cal Number - most likely the number of times that the IWS 
        /// has been re-calibrated
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Number of IWS Cals</returns>
        private static int GetIWSCalNumber(ushort value)
        {
            // Indices 0 to 2 weigh 4, 2 and 1, so the result is the top three bits, value >> 13,
            // from 0 to 7; 40961 gives 4 + 1 = 5.
            bool[] bits = GetBitsOfUShort(value);
            int val = 0;
            for (int i = 0; i < 3; i++)
            {
                if (bits[i])
                { val += Convert.ToInt32(Math.Pow(2, 2 - i)); }
            }
            return val;
        }
        /// <summary>
        /// Gets the SA_ID (HEED# ID)
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Current HEED, HawKen, or SA ID</returns>
        private static int GetSAID(ushort value)
        {
            // Takes the high byte, value >> 8, giving 0 to 255. The sum is held in a float, which
            // stores these integers exactly, before conversion back to int; 40961 gives 128 + 32 =
            // 160.
            bool[] bits = GetBitsOfUShort(value);
            float val = 0;
            for (int i = 0; i < 8; i++)
            {
                if (bits[i])
                { val += Convert.ToSingle(Math.Pow(2, 7 - i)); }
            }
            return Convert.ToInt32(val);
        }
        /// <summary>
        /// Gets the HED_ID (HEED# ID)
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Current HEED, HawKen, or SA ID</returns>
        private static int GetHEDID(ushort value)
        {
            // Takes the low byte, value & 0xFF, giving 0 to 255; 40961 gives 1 and 4779 gives 171.
            bool[] bits = GetBitsOfUShort(value);
            float val = 0;
            for (int i = 8; i < 16; i++)
            {
                if (bits[i])
                { val += Convert.ToSingle(Math.Pow(2, 15 - i)); }
            }
            return Convert.ToInt32(val);
        }
        /// <summary>
        /// Gets the scaling string of the accelerometers - probably needs to be changed if it is not 3.472 bits/mV
        /// </summary>
        /// <param name="value"></param>
        /// <returns>X=x  Y=y  where the equation calculates based off 3.472 bits/mV scale factor of accelerometer</returns>
        /// <example>AccY value: 16436 -> 16436 * 1000/3.472  = 4735253 mg's;  4735253/9.806 =  483 G's</example>
        private static float GetAccelScaleFactor(ushort value)
        {
            // Reads the word as four 4-bit groups, most significant first, and weights them 1000,
            // 100, 10 and 1, so the word 13426, whose hex digits are 3, 4, 7 and 2, gives 3472. A
            // group can reach 15, so a group above 9 does not stay within one decimal digit: 160,
            // whose third group is 10, gives 100, and 65535 gives 16665.
            bool[] bits = GetBitsOfUShort(value);
            float thousand = 0;
            for (int i = 0; i < 4; i++)
            {
                if (bits[i])
                { thousand += Convert.ToSingle(Math.Pow(2, 3 - i)); }
            }
            float hundred = 0;
            for (int i = 4; i < 8; i++)
            {
                if (bits[i])
                { hundred += Convert.ToSingle(Math.Pow(2, 7 - i)); }
            }
            float ten = 0;
            for (int i = 8; i < 12; i++)
            {
                if (bits[i])
                { ten += Convert.ToSingle(Math.Pow(2, 11 - i)); }
            }
            float one = 0;
            for (int i = 12; i < 16; i++)
            {
                if (bits[i])
                { one += Convert.ToSingle(Math.Pow(2, 15 - i)); }
            }
            float val = (thousand * 1000) + (hundred *100)
                                        + (ten*10) + one;
            return val;
        }
        /// <summary>
        /// Performs the calculation for the standard deviation
        /// </summary>
        /// <param name="values"></param>
        /// <returns>StdDev</returns>
        private static double CalculateStandardDeviation(float[] values)
        {
            // Computes the population standard deviation, dividing by n rather than n - 1, as the
            // mean of the squares minus the square of the mean. For {1, 3}: the mean is 2, the
            // squares sum to 10, 10 / 2 = 5, 5 - 4 = 1, and the result is 1. An empty array throws
            // from Average before any other step runs.
            double ret = 0;
            double avg = values.Average();
            //Perform the Sum of value^2
            double sum = 0;
            foreach (float d in values)
            {
                double val = d;
                sum += val * val;
            }
            double sum2 = sum / values.Count();
            // Rounding can make sum2 - avg * avg slightly negative when all values are nearly
            // equal; clamping at 0 keeps Math.Sqrt from returning NaN.
            ret = Math.Sqrt(Math.Max(0, sum2 - avg * avg));
            return ret;
        }
        /// <summary>
        /// returns an "A" or "D" depending upon whether the value is true or false
        /// </summary>
        /// <param name="isAnalog"></param>
        /// <returns>"A" or "D"</returns>
        private static string AorD(bool isAnalog)
        {
            if (isAnalog)
            { return "A"; }
            else
            { return "D"; }
        }
        #endregion
        #region Variables
        #region Sizing
        /// <summary>
        /// Callers in this file test _theInstance for null before using these properties; without
        /// that test the getters throw NullReferenceException.
        /// </summary>
        private static int BufferStartReadLocationData
        {
            get { return _theInstance._dataReadLocation; }
        }
        private static int BufferStartReadLocationGPS
        {
            get { return _theInstance._gpsReadLocation; }
        }
        /// <summary>
        /// Appends one line to the shared log C:\temp\NI_Results.txt. File.AppendText creates the
        /// file if it is missing but throws if the folder does not exist. Each call opens and
        /// disposes the writer, so every entry is flushed at once.
        /// </summary>
        public static void WriteStringToFile(string text)
        {
            using (StreamWriter sw = File.AppendText("C:\\temp\\NI_Results.txt"))
            {
                sw.WriteLine(text);
            }
        }
        /// <summary>
        /// Writes a label, the seconds elapsed since Before with four decimals, and the word
        /// seconds, for example GetChannels:  0.1234  seconds. The N4 format also inserts group
        /// separators in the current culture, so 1234.5 seconds prints as 1,234.5000 in an English
        /// culture.
        /// </summary>
        public static void WriteTimeToFile(string descrip, DateTime Before)
        {
            using (StreamWriter sw = File.AppendText("C:\\temp\\NI_Results.txt"))
            {
                double T = (DateTime.Now - Before).TotalSeconds;
                sw.Write(descrip + ":  ");
                sw.Write(T.ToString("N4"));
                sw.WriteLine("  seconds");
            }
        }
        /// <summary>
        /// Counts the unread values in the data ring as the write position minus the read position,
        /// adding the buffer length when the writer has wrapped behind the reader. With length
        /// 1000, write 100 and read 900, the result is -800 + 1000 = 200; equal positions count as
        /// 0 unread values.
        /// </summary>
        private static int NumberOfValidValuesData
        {
            get
            {
                int val = _theInstance._dataWriteLocation -
                          _theInstance._dataReadLocation;
                if (val < 0)
                {
                    val += _theInstance._dataBufferLength;
                }
                return val;
            }
        }
        /// <summary>
        /// Same calculation for the GPS ring: with length 200, write 30 and read 170, the result is
        /// -140 + 200 = 60.
        /// </summary>
        private static int NumberOfValidValuesGPS
        {
            get
            {
                int val = _theInstance._gpsWriteLocation -
                          _theInstance._gpsReadLocation;
                if (val < 0)
                {
                    val += _theInstance._gpsBufferLength;
                }
                return val;
            }
        }
        #endregion
        #endregion
    }
}
