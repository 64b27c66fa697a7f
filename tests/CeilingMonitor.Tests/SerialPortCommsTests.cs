/*
 * Tests SerialPortComms by having socat link two pseudo-terminals inside a fresh temporary folder,
 * opening one end as the serial port and writing ASCII text into the other. Every packet the
 * component reports goes through its callback into a blocking queue, and Next takes packets from
 * it in order. xUnit builds a new instance for each test, so each test gets its own folder and
 * socat processes, which Dispose then kills and removes. Each test disposes the port in a finally
 * block so it is closed before Dispose runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using IxnoLio;
using Xunit;

namespace CeilingMonitor.Tests
{
    /// <summary>
    /// Runs SerialPortComms on one end of socat pseudo-terminal pairs and writes at the other.
    /// </summary>
    public class SerialPortCommsTests : IDisposable
    {
        /// <summary>
        /// Passed to SerialPortComms as its period in milliseconds; the silence test also uses it
        /// for its timing bounds.
        /// </summary>
        const int PeriodmS = 100;
        readonly string folder = Directory.CreateTempSubdirectory("ptys").FullName;
        readonly List<Process> socats = new List<Process>();
        /// <summary>
        /// Filled through the component's callback; the blocking collection lets the test thread
        /// wait for items with a timeout.
        /// </summary>
        readonly BlockingCollection<CommPacket> packets = new BlockingCollection<CommPacket>();

        /// <summary>
        /// Starts a pair; returns the port's path and the far end's path.
        /// </summary>
        (string port, string farEnd) StartPair(string name)
        {
            // Both link names include the pair name, so pairs started in one test don't clash.
            string port = Path.Combine(folder, name + "Port");
            string farEnd = Path.Combine(folder, name + "Far");
            Process socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={port} pty,raw,echo=0,link={farEnd}") { UseShellExecute = false });
            socats.Add(socat);
            Stopwatch wait = Stopwatch.StartNew();
            // socat creates the links asynchronously, so poll until both exist, failing after five
            // seconds rather than hanging.
            while (!(File.Exists(port) && File.Exists(farEnd)))
            {
                Assert.True(wait.ElapsedMilliseconds < 5000, "socat made no pseudo-terminals");
                Thread.Sleep(20);
            }
            return (port, farEnd);
        }

        static void Write(string farEnd, string text)
        {
            using (FileStream stream = new FileStream(farEnd, FileMode.Open, FileAccess.Write))
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        CommPacket Next()
        {
            CommPacket packet;
            // Fails the test after five seconds rather than blocking forever if the component
            // never reports.
            Assert.True(packets.TryTake(out packet, 5000), "no packet arrived");
            return packet;
        }

        [Fact]
        public void LinesArriveAsPacketsAndFollowARestart()
        {
            var first = StartPair("a");
            var second = StartPair("b");
            SerialPortComms comms = new SerialPortComms(first.port, packets.Add, PeriodmS, 1000);
            try
            {
                Write(first.farEnd, "first\r\nsecond\r\n");
                CommPacket one = Next();
                CommPacket two = Next();
                Assert.Equal(first.port, one.Source);
                // Lines split at "\n" and keep the "\r", so writing "first\r\nsecond\r\n" is
                // expected to give "first\r" and then "second\r".
                Assert.Equal("first\r", one.ReceivedString);
                Assert.Equal("second\r", two.ReceivedString);
                Assert.False(one.ConsecutiveNoReplyAlarm || two.ConsecutiveNoReplyAlarm);

                // After the restart, packets from the new port must report that port as their
                // Source.
                comms.RestartComms(second.port);
                Assert.Equal(second.port, comms.ComPort);
                Write(second.farEnd, "third\r\n");
                CommPacket three = Next();
                Assert.Equal(second.port, three.Source);
                Assert.Equal("third\r", three.ReceivedString);
            }
            finally
            {
                comms.DisposeSerialPort();
            }
        }

        [Fact]
        public void SilenceGivesOneAlarmAtTheLimit()
        {
            var pair = StartPair("c");
            Stopwatch elapsed = Stopwatch.StartNew();
            SerialPortComms comms = new SerialPortComms(pair.port, packets.Add, PeriodmS, 3);
            try
            {
                CommPacket alarm = Next();
                Assert.True(alarm.ConsecutiveNoReplyAlarm);
                Assert.Equal(pair.port, alarm.Source);
                // With a limit of 3 and a 100 ms period, the alarm is expected no earlier than 200
                // ms after construction.
                Assert.True(elapsed.ElapsedMilliseconds >= 2 * PeriodmS);
                CommPacket early;
                // Another period with no packet shows that the silence count started again rather
                // than alarming again at once.
                Assert.False(packets.TryTake(out early, PeriodmS), "the count did not start again");
            }
            finally
            {
                comms.DisposeSerialPort();
            }
        }

        public void Dispose()
        {
            foreach (Process socat in socats)
            {
                // socat is killed before the folder is deleted, so the links are gone by the time
                // Delete runs.
                socat.Kill();
                socat.WaitForExit(5000);
                socat.Dispose();
            }
            Directory.Delete(folder, true);
        }
    }
}
