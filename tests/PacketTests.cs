/*
 * Pins the exact bytes Pack produces for two packets and the range checks on Packet's setters.
 */
using System;
using Xunit;

namespace Elnolor.Sytera.Tests
{
	public class PacketTests
	{
		[Fact]
		public void PackGivesTheWireBytes()
		{
			Packet packet = new Packet(5, PacketPriority.Low, 2);
			packet.Command = 7;
			packet[1] = 0x33;
			Assert.Equal(new byte[] { 0x0F, 0xFB, 0x05, 0x02, 0x07, 0x33, 0xB5, 0x04 }, PacketParserTests.Wire(packet));

			Assert.Equal(new byte[] { 0x0F, 0xF8, 0xC8, 0x40, 0xF1, 0x04 }, PacketParserTests.Wire(new Packet(200, PacketPriority.High, 0, true)));
		}

		[Fact]
		public void FieldRules()
		{
			Packet packet = new Packet(1, PacketPriority.High, 0, true);

			Assert.Throws<ArgumentOutOfRangeException>(() => packet.Address = 256);
			Assert.Throws<ArgumentOutOfRangeException>(() => packet.Address = -1);
			Assert.Throws<ArgumentOutOfRangeException>(() => packet.DataSize = 9);
			// Command fills data byte 0, as echo[0] shows in SerialBusTests; this packet has no
			// data bytes, and the setter throws.
			Assert.Throws<ArgumentOutOfRangeException>(() => packet.Command = 1);

			// Changing DataSize leaves the RTR flag set.
			packet.DataSize = 3;
			Assert.True(packet.Rtr);
			Assert.Equal(3, packet.DataSize);
		}
	}
}
