/*
 * Drives a SerialBus over a port that echoes what it writes. The handlers push each sent and
 * received packet into blocking collections, and each test waits on those collections with a
 * timeout.
 */
using System;
using System.Collections.Concurrent;
using Xunit;

namespace Elnolor.Sytera.Tests
{
	/// <summary>
	/// Runs on the loopback stand-in (stubs/loopback.sh), whose port sends every written byte back.
	/// All tests that open the port stay in this class, so only one holds it at a time.
	/// </summary>
	public class SerialBusTests : IDisposable
	{
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

		private readonly SerialBus m_Bus;
		private readonly BlockingCollection<Packet> m_Sent = new BlockingCollection<Packet>();
		private readonly BlockingCollection<Packet> m_Received = new BlockingCollection<Packet>();

		/// <summary>
		/// xUnit builds a new instance for each test, so every test opens its own bus and Dispose
		/// closes it afterward.
		/// </summary>
		public SerialBusTests()
		{
			string port = Environment.GetEnvironmentVariable("LOOPBACK_PORT");
			Assert.False(string.IsNullOrEmpty(port), "LOOPBACK_PORT is unset: run the tests through stubs/loopback.sh.");

			m_Bus = new SerialBus(port);
			m_Bus.PacketSent += (source, args) => m_Sent.Add(args.Packet);
			m_Bus.PacketReceived += (source, args) => m_Received.Add(args.Packet);
			m_Bus.Open();
		}

		public void Dispose()
		{
			m_Bus.Dispose();
		}

		private static Packet Take(BlockingCollection<Packet> packets, string what)
		{
			Packet packet;
			// TryTake blocks for up to Timeout, so a lost echo fails the test instead of hanging
			// it.
			Assert.True(packets.TryTake(out packet, Timeout), "No packet " + what + " within " + Timeout + ".");
			return packet;
		}

		[Fact]
		public void SendBlockingRaisesSentAndTheEchoIsReceived()
		{
			Packet packet = new Packet(42, PacketPriority.Low, 3, true);
			packet.Command = 9;
			packet[2] = 0xEE;

			m_Bus.SendBlocking(packet);

			// The sent event hands back the same instance that was passed to SendBlocking.
			Assert.Same(packet, Take(m_Sent, "sent"));
			Packet echo = Take(m_Received, "received");
			Assert.Equal(42, echo.Address);
			Assert.Equal(PacketPriority.Low, echo.Priority);
			Assert.True(echo.Rtr);
			Assert.Equal(3, echo.DataSize);
			Assert.Equal(new byte[] { 9, 0, 0xEE }, new[] { echo[0], echo[1], echo[2] });
		}

		[Fact]
		public void SendQueuesACopy()
		{
			Packet packet = new Packet(10, PacketPriority.High, 1);
			packet.Command = 5;

			m_Bus.Send(packet);
			// Changing the packet after Send must not reach the packet already queued, and the
			// echoes must arrive in send order.
			packet.Address = 11;
			m_Bus.Send(packet);

			Assert.Equal(10, Take(m_Received, "received").Address);
			Assert.Equal(11, Take(m_Received, "received").Address);
		}

		[Fact]
		public void CloseClosesThePort()
		{
			Assert.True(m_Bus.IsOpen);
			m_Bus.Close();
			Assert.False(m_Bus.IsOpen);
		}

		[Fact]
		public void DisposeClosesThePort()
		{
			// The fixture's Dispose still runs after this test, so a second Dispose must not
			// throw.
			m_Bus.Dispose();
			Assert.False(m_Bus.IsOpen);
		}
	}
}
