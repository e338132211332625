using System;
using System.Threading;

namespace Elnolor.Sytera.Example
{
	/// <summary>
	/// Sends three packets on the port named by the first argument and prints each packet sent
	/// and received. On a port wired in loopback every packet comes back.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 1) {
				Console.Error.WriteLine("Usage: Example PORT");
				return 2;
			}

			CountdownEvent echoes = new CountdownEvent(3);
			SerialBus bus = new SerialBus(args[0]);

			bus.PacketSent += (source, e) => Print("sent", e.Packet);
			bus.PacketReceived += (source, e) => { Print("received", e.Packet); echoes.Signal(); };
			bus.Open();

			Packet packet = new Packet(5, PacketPriority.Low, 2);
			packet.Command = 7;
			packet[1] = 0x33;
			bus.Send(packet);
			bus.Send(new Packet(6, PacketPriority.High, 0, true));
			bus.SendBlocking(new Packet(200, PacketPriority.High, 1));

			bool complete = echoes.Wait(TimeSpan.FromSeconds(5));
			bus.Close();
			if (!complete)
				Console.Error.WriteLine("Not every packet came back.");
			return complete ? 0 : 1;
		}

		private static void Print(string what, Packet packet)
		{
			string data = "";
			for (int idx = 0; idx < packet.DataSize; idx++)
				data += string.Format(" {0:X2}", packet[idx]);
			Console.WriteLine("{0,-8} address {1,3}  priority {2,-4}  rtr {3,-5}  data{4}", what, packet.Address, packet.Priority, packet.Rtr, data);
		}
	}
}
