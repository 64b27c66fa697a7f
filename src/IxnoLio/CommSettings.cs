/*
 * Declares a device mode enum and two delegates taking a CommPacket.
 */
namespace IxnoLio
{
	public enum ModeSpecifier { Ratemeter, AlphaBeta, DoseRate, Unknown }
	public delegate void SerialCommsDelegate(CommPacket commPacket);
	public delegate void SerialStreamUpdateDelegate(CommPacket commPacket);
}
