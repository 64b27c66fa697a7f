using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace IxnoLio
{
    /// <summary>
    /// Reads one serial port at 9600 baud, 8N1. Every timeout period the text that has arrived is
    /// taken, and each complete line is delivered as a packet. A period without a complete line is
    /// a no-reply; at the limit one alarm packet is delivered and the count starts again. A port
    /// that cannot be opened stays closed and so never replies.
    /// </summary>
    internal class SerialPortComms
    {
        private readonly SerialStreamUpdateDelegate update;
        private readonly int consecutiveNoReplyLimit;
        private readonly object sync = new object();
        private readonly Timer timer;
        private SerialPort serialPort;
        private string receivedText = string.Empty;
        private int consecutiveNoReplyCount;
        private bool disposed;

        public SerialPortComms(string comPort, SerialStreamUpdateDelegate update, double timeoutmS, int consecutiveNoReplyLimit)
        {
            this.update = update;
            this.consecutiveNoReplyLimit = consecutiveNoReplyLimit;
            OpenPort(comPort);
            timer = new Timer(TimeoutElapsed, null, TimeSpan.FromMilliseconds(timeoutmS), TimeSpan.FromMilliseconds(timeoutmS));
        }

        public string ComPort { get; private set; }

        /// <summary>
        /// Kept here for the handler, which counts invalid replies per port.
        /// </summary>
        public int ScrambledCount { get; set; }

        /// <summary>
        /// Closes the port and opens the named one, with the received text and counts cleared.
        /// </summary>
        public void RestartComms(string comPort)
        {
            lock (sync)
            {
                ClosePort();
                OpenPort(comPort);
            }
        }

        public void DisposeSerialPort()
        {
            lock (sync)
            {
                disposed = true;
                timer.Dispose();
                ClosePort();
            }
        }

        private void OpenPort(string comPort)
        {
            ComPort = comPort;
            receivedText = string.Empty;
            consecutiveNoReplyCount = 0;
            ScrambledCount = 0;
            serialPort = new SerialPort(comPort, 9600, Parity.None, 8, StopBits.One);
            try
            {
                serialPort.Open();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is InvalidOperationException)
            {
                // The port stays closed, so the no-reply count moves the handler on.
            }
        }

        private void ClosePort()
        {
            serialPort.Dispose();
        }

        private void TimeoutElapsed(object state)
        {
            lock (sync)
            {
                if (disposed)
                    return;

                try
                {
                    if (serialPort.IsOpen)
                        receivedText += serialPort.ReadExisting();
                }
                catch (IOException)
                {
                }

                int lineEnd = receivedText.IndexOf('\n');
                if (lineEnd < 0)
                {
                    consecutiveNoReplyCount++;
                    if (consecutiveNoReplyCount >= consecutiveNoReplyLimit)
                    {
                        consecutiveNoReplyCount = 0;
                        update(new CommPacket { Source = ComPort, ConsecutiveNoReplyAlarm = true });
                    }
                    return;
                }

                consecutiveNoReplyCount = 0;
                // The delegate may restart the comms, which clears the received text and ends
                // this loop.
                while (lineEnd >= 0)
                {
                    string line = receivedText.Substring(0, lineEnd);
                    receivedText = receivedText.Substring(lineEnd + 1);
                    update(new CommPacket { Source = ComPort, ReceivedString = line });
                    lineEnd = receivedText.IndexOf('\n');
                }
            }
        }
    }
}
