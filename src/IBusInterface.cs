/*
 * Contract for a packet bus: opening and closing, immediate or queued sending, and send and
 * receive events.
 */
namespace Elnolor.Sytera
{
	public interface IBusInterface
	{
		int Delay { get; set; }
		event BusPacketIoEventHandler PacketReceived;
		event BusPacketIoEventHandler PacketSent;

		void Open();
		void Close();
		bool IsOpen { get; }

		void SendBlocking(Packet packet);
		void Send(Packet packet);
	}
}
