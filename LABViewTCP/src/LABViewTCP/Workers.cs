/*
 * Runs the background loop that reads server messages from the shared stream and routes them by
 * type. Analog samples, and GPS rows when enabled, go into two unmanaged ring buffers held by
 * Holdings; status and reply messages go to the console. The loop ends normally once cancellation
 * is pending and a reply code arrives. The completion handler restarts the worker unless it was
 * cancelled or failed with an IOException.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace LABViewTCP
{
    class Workers
    {
        public static void _dataReaderWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (Holdings._theInstance != null)
            {
                // Cancellation requested before the first read ends the run at once without
                // touching the stream.
                if (Holdings._theInstance._dataReaderWorker.CancellationPending)
                {
                    e.Cancel = true;
                }
                else
                {
                    // Read on until the reply to StopStreaming, once CancelAsync has been called, ends the stream
                    short responseType;
                    do
                    {
                        DateTime TimeWhenMessageReceived = DateTime.Now;
                        double timeMessageReceived;
                        byte[] reply = Communications.GetServerResponse(CommandsToServer.CRIOStream, out responseType, out timeMessageReceived);
                        if (responseType == (Int16)Communications.ServerMessage.AnalogData)
                        {

                            float[] stream = StreamingDataParsers.ParseDataFromMessage(reply, timeMessageReceived);

                            Int32 n = stream.Count();
                            // Floats are 4 bytes, so the pointer plus n × 4 is compared with the
                            // buffer end; an exact fit takes the else branch and leaves the
                            // pointer at the end, so the next message wraps with n1 = 0.
                            if ((Int64)Holdings._theInstance._dataBufferPointer + n * 4 > (Int64)Holdings._theInstance._dataBufferEnd)
                            {
                                // Split write: n1 floats fill the tail, the rest go to the start,
                                // and the write location restarts at their count. With 8 bytes
                                // left and n = 5, 2 floats go at the end, 3 at the start, and the
                                // pointer ends 12 bytes past the start.
                                int n1 = (Int32)((Int64)Holdings._theInstance._dataBufferEnd - (Int64)Holdings._theInstance._dataBufferPointer) / 4;
                                Marshal.Copy(stream, 0, Holdings._theInstance._dataBufferPointer, n1);
                                Holdings._theInstance._dataBufferPointer = Holdings._theInstance._dataBufferInitial;
                                float[] remainder = new float[stream.Length - n1];
                                Array.Copy(stream, n1, remainder, 0, remainder.Length);
                                Marshal.Copy(remainder, 0, Holdings._theInstance._dataBufferPointer, n - n1);
                                Holdings._theInstance._dataWriteLocation = n - n1;
                                Holdings._theInstance._dataBufferPointer = (IntPtr)((Int64)Holdings._theInstance._dataBufferPointer + (n - n1) * 4);
                            }
                            else
                            {
                                Marshal.Copy(stream, 0, Holdings._theInstance._dataBufferPointer, n);
                                Holdings._theInstance._dataWriteLocation += n;
                                Holdings._theInstance._dataBufferPointer = (IntPtr)((Int64)Holdings._theInstance._dataBufferPointer + n * 4);
                            }
                        }
                        else if (responseType == (Int16)Communications.ServerMessage.ServerStatusStruct)
                        {
                            // A status message produces output only when the server reports itself
                            // connected.
                            ServerStatusStruct serverStatus = ByteUtilities.ConvertToServerStatusStruct(reply);
                            if (serverStatus.Connected)
                            {
                                System.Console.WriteLine("Server=Good");
                            }
                        }
                        else if (responseType == (Int16)Communications.ServerMessage.GPSData)
                        {
                            double[] stream = StreamingDataParsers.ParseGPSDataFromMessage(reply, timeMessageReceived);
                            Int32 n = stream.Count();

                            // GPS rows are copied only when _sendGPSData is set, with the same
                            // wrap-around logic as the analog buffer but 8-byte doubles.
                            if(Holdings._theInstance._sendGPSData)
                            {
                                if ((Int64)Holdings._theInstance._gpsBufferPointer + n * 8 > (Int64)Holdings._theInstance._gpsBufferEnd)
                                {
                                    int n1 = (Int32)((Int64)Holdings._theInstance._gpsBufferEnd - (Int64)Holdings._theInstance._gpsBufferPointer) / 8;
                                    Marshal.Copy(stream, 0, Holdings._theInstance._gpsBufferPointer, n1);
                                    Holdings._theInstance._gpsBufferPointer = Holdings._theInstance._gpsBufferInitial;
                                    double[] remainder = new double[stream.Length - n1];
                                    Array.Copy(stream, n1, remainder, 0, remainder.Length);
                                    Marshal.Copy(remainder, 0, Holdings._theInstance._gpsBufferPointer, n - n1);
                                    Holdings._theInstance._gpsWriteLocation = n - n1;
                                    Holdings._theInstance._gpsBufferPointer = (IntPtr)((Int64)Holdings._theInstance._gpsBufferPointer + (n - n1) * 8);
                                }
                                else
                                {
                                    Marshal.Copy(stream, 0, Holdings._theInstance._gpsBufferPointer, n);
                                    Holdings._theInstance._gpsWriteLocation += n;
                                    Holdings._theInstance._gpsBufferPointer = (IntPtr)((Int64)Holdings._theInstance._gpsBufferPointer + n * 8);
                                }
                            }
                        
                        }
                        else if(responseType == (Int16)Communications.ServerMessage.ReplyCode)
                        {
                            ServerReplyStruct reply1 = ByteUtilities.ConvertToServerReplyStruct(reply);
                            // Reply codes are printed without a newline, as the code, a dash and
                            // the message.
                            Console.Write(string.Format("{0} - ", reply1.code) + reply1.message);

                        }
                    }
                    // Data arriving after CancelAsync is still stored; only a reply code seen
                    // while cancellation is pending leaves the loop.
                    while (!(Holdings._theInstance._dataReaderWorker.CancellationPending
                             && responseType == (Int16)Communications.ServerMessage.ReplyCode));
                    // Marking the run cancelled keeps the completion handler from restarting it.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// A run that ends cancelled, or with an IOException, is not restarted; any other exception
        /// from the loop, such as an index error while parsing, starts a new run after 10 ms.
        /// </summary>
        public static void _dataReaderWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
            // A closed link ends the reader: a new run would only fail again
            if (Holdings._theInstance != null && !e.Cancelled && !(e.Error is System.IO.IOException))
            {
                Thread.Sleep(10);
                Holdings._theInstance._dataReaderWorker.RunWorkerAsync();
            }
        }
    }
}
