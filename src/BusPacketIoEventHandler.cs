/*
 * Signature for SerialBus events that report a packet sent or received.
 */
namespace Elnolor.Sytera
{
	public delegate void BusPacketIoEventHandler(object source, BusPacketIoEventArgs args);
}
