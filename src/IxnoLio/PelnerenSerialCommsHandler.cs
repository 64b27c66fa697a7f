/*
 * Keeps one serial connection per required unit ID and hops each connection across the machine's
 * COM ports until it hears a unit it wants. Setting RequiredIDList rebuilds the SerialPortComms
 * list, and GetNextComPort hands out ports in sorted order that no connection is using.
 * ReceiveComm runs for each packet: it parses the packet with the enhanced parser and posts wanted
 * packets to UpdateDelegate on the UI dispatcher. It moves a connection to the next port after a
 * no-reply alarm, after two scrambled packets, or as soon as a valid packet shows an unwanted ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.IO.Ports;

namespace IxnoLio
{		

	
	internal class PelnerenSerialCommsHandler
	{
		private List<uint> requiredIDList;
		/// <summary>
		/// The setter rebuilds the connections only when the list size changes; a new list of the
		/// same length keeps the existing ports.
		/// </summary>
		public List<uint> RequiredIDList
		{
			get 
			{ 
				return requiredIDList;
			}

			set
			{
				ResetSerialPortCommsList(value);
			}
		}

		public SerialCommsDelegate UpdateDelegate
		{
			private get; 
			set;
		}

		/// <summary>
		/// Disposes every connection, then creates one per ID. GetNextComPort reads
		/// serialPortComms, so each new connection skips the ports already given out, as long as
		/// free ports remain.
		/// </summary>
		void ResetList()
		{
			foreach (SerialPortComms port in serialPortComms)
			{
				port.DisposeSerialPort();
			}
			serialPortComms.Clear();

			if (requiredIDList != null)
			{
				foreach (uint id in requiredIDList)
				{
					serialPortComms.Add(new SerialPortComms(GetNextComPort(), new SerialStreamUpdateDelegate(ReceiveComm), parser.CommsTimeoutmS, 2));
				}
			}
		}

		void ResetSerialPortCommsList(List<uint> newRequiredIDList)
		{
			int newCount = newRequiredIDList == null ? 0 : newRequiredIDList.Count;
			int oldCount = requiredIDList == null ? 0 : requiredIDList.Count;
			requiredIDList = newRequiredIDList;

			if (newCount != oldCount)
				ResetList();
		}

		List<SerialPortComms> serialPortComms = new List<SerialPortComms>();
		PelnerenEnhancedProtocolParser parser = new PelnerenEnhancedProtocolParser();

		public PelnerenSerialCommsHandler(SerialCommsDelegate updateDelegate)
		{
			UpdateDelegate = updateDelegate;
		}

		public PelnerenSerialCommsHandler(List<uint> requiredIDList, SerialCommsDelegate updateDelegate)
		{
			RequiredIDList = requiredIDList;
			UpdateDelegate = updateDelegate;
		}

		List<string> windowsPorts = new List<string>();
		List<string> usedPorts = new List<string>();
		List<string> availablePorts = new List<string>();
		string lastComport = "";

		/// <summary>
		/// Round-robin over free ports, sorted as strings, so "COM10" comes before "COM2". If
		/// GetPortNames throws, the previous windowsPorts list is reused.
		/// </summary>
		string GetNextComPort()
		{
			try
			{
				windowsPorts = SerialPort.GetPortNames().ToList();
			}
			catch
			{				
			}

			usedPorts.Clear();
			foreach (var serialPort in serialPortComms)
				usedPorts.Add(serialPort.ComPort);

			try
			{
				availablePorts = windowsPorts.Except(usedPorts).OrderBy(x => x).ToList();
			}
			catch
			{				
			}

			switch (availablePorts.Count)
			{
				case 0:
					lastComport = "COM999";  // Return a non existant port name, as there isnt one available
					break;
				case 1:
					lastComport = availablePorts[0];
					break;
				default:
					// Picks the first free port that sorts after the last one handed out. With
					// COM1, COM3 and COM4 free, a last port of COM3 gives COM4, and a last port of
					// COM4 finds nothing and wraps to COM1.
					lastComport = availablePorts.FirstOrDefault(port => string.Compare(port, lastComport) == 1);
					if (string.IsNullOrEmpty(lastComport))
						lastComport = availablePorts[0];
					break;				
			}

			return lastComport;
		}

		/// <summary>
		/// ReceiveComm reads parser.IsValid right after assigning ReceivedString, so one shared
		/// parser serves all connections. Dispatch to the UI happens before the connection lookup,
		/// so a wanted packet is still posted even if its Source matches no connection.
		/// </summary>
		public void ReceiveComm(CommPacket commPacket)
		{
			bool matchingCommsID = false;
			bool scrambled = false;

			if (commPacket == null)
				return;

			if (!commPacket.ConsecutiveNoReplyAlarm)
			{
				parser.ReceivedString = commPacket.ReceivedString;

				if (!parser.IsValid)
					scrambled = true;

				// got a valid pelneren received string
				if (parser.IsValid)
				{
					matchingCommsID = RequiredIDList.Contains(parser.UnitSerialNumber);
					// only update for pelnerens on our watchlist
					if (matchingCommsID && (UpdateDelegate != null))
					{ // receive comms are updated on UI thread
						try
						{
							Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, UpdateDelegate, commPacket);
						}
						catch { }
					}
				}
			}
			
			// Connections are matched to packets by COM port name; a packet from a port no
			// connection owns causes no port change.
			SerialPortComms spc = serialPortComms.FirstOrDefault(rc => rc.ComPort == commPacket.Source);
			
			if (spc == null)
				return;

			if (commPacket.ConsecutiveNoReplyAlarm)
			{ // after consecutive no reply events restart comms with new port
				spc.RestartComms(GetNextComPort());
				return;
			}

			// change port is after every 2 dodgy packets or if we just received an unwanted unit ID
			if (scrambled)
			{
				spc.ScrambledCount++;
				if (spc.ScrambledCount >= 2)
				{
					spc.RestartComms(GetNextComPort());
					spc.ScrambledCount = 0;
				}
				return;
			}
			
			// Any valid packet clears the scrambled count, so only back-to-back bad packets lead
			// to a port change.
			spc.ScrambledCount = 0;
			if (!matchingCommsID)
			{
				spc.RestartComms(GetNextComPort());
				return;
			}
		}
	}
}
