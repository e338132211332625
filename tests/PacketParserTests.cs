/*
 * Checks PacketParser against bytes made by Pack. Packets are turned into wire bytes by Wire, fed
 * in pieces, whole, or behind garbage, and read back with Next until it returns null. Packets are
 * compared by their wire bytes. The size tests probe the BUFFER_SIZE limit on bytes that have been
 * fed but not yet taken out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Elnolor.Sytera.Tests
{
	public class PacketParserTests
	{
		private static Packet MakePacket(int address, PacketPriority priority, bool rtr, params byte[] data)
		{
			Packet packet = new Packet(address, priority, data.Length, rtr);
			for (int idx = 0; idx < data.Length; idx++)
				packet[idx] = data[idx];
			return packet;
		}

		/// <summary>
		/// Keeps only the first Size bytes of each Pack result and joins them in order; PacketTests
		/// uses it as well.
		/// </summary>
		internal static byte[] Wire(params Packet[] packets)
		{
			return packets.SelectMany(packet => packet.Pack().Take(packet.Size).ToArray()).ToArray();
		}

		private static void AssertSame(Packet expected, Packet actual)
		{
			Assert.NotNull(actual);
			Assert.Equal(Wire(expected), Wire(actual));
		}

		[Fact]
		public void PacketsFedInPiecesComeBackOneByOne()
		{
			Packet[] sent = {
				MakePacket(5, PacketPriority.Low, false, 7, 0x33),
				MakePacket(200, PacketPriority.High, true),
				MakePacket(0, PacketPriority.High, false, 1, 2, 3, 4, 5, 6, 7, 8),
			};
			byte[] wire = Wire(sent);
			PacketParser parser = new PacketParser();
			List<Packet> received = new List<Packet>();

			// Five-byte pieces let packet boundaries fall inside a piece, so Next must hold back a
			// partial packet until a later Feed completes it.
			for (int start = 0; start < wire.Length; start += 5) {
				byte[] piece = wire.Skip(start).Take(5).ToArray();
				parser.Feed(piece, piece.Length);
				for (Packet packet = parser.Next(); packet != null; packet = parser.Next())
					received.Add(packet);
			}

			Assert.Equal(sent.Length, received.Count);
			// The same wire bytes: the same address, priority, RTR and data.
			for (int idx = 0; idx < sent.Length; idx++)
				AssertSame(sent[idx], received[idx]);
			Assert.Null(parser.Next());
		}

		[Fact]
		public void GarbageAndACorruptPacketBeforeAValidOneAreSkippedInTheSameCall()
		{
			byte[] corrupt = Wire(MakePacket(1, PacketPriority.High, false, 1, 2, 3, 4, 5, 6, 7, 8));
			// Flipping the low bit of byte 12 corrupts the first packet, and the parser must skip
			// it and the five garbage bytes before it within this one Feed.
			corrupt[12] ^= 0x01;
			Packet valid = MakePacket(2, PacketPriority.Low, true);
			byte[] wire = new byte[] { 0x00, 0xFF, 0x33, 0x04, 0x12 }.Concat(corrupt).Concat(Wire(valid)).ToArray();
			PacketParser parser = new PacketParser();

			parser.Feed(wire, wire.Length);

			AssertSame(valid, parser.Next());
			Assert.Null(parser.Next());
		}

		[Fact]
		public void FeedIsJudgedBySize()
		{
			PacketParser parser = new PacketParser();
			byte[] wire = Wire(MakePacket(3, PacketPriority.High, false, 1, 2, 3));
			parser.Feed(wire, wire.Length);

			// Next is never called, so the first N packet bytes stay buffered. N + 0 +
			// (BUFFER_SIZE - N) fills the buffer exactly, so one more byte overflows. The
			// zero-filled arrays show that only the length argument counts.
			parser.Feed(new byte[PacketParser.BUFFER_SIZE], 0);
			parser.Feed(new byte[PacketParser.BUFFER_SIZE], PacketParser.BUFFER_SIZE - wire.Length);
			Assert.Throws<OverflowException>(() => parser.Feed(wire, 1));
		}

		[Fact]
		public void AFullBufferOfPacketsAllComesOut()
		{
			Packet packet = MakePacket(4, PacketPriority.Low, false, 1, 2);
			// Integer division keeps the wire no longer than BUFFER_SIZE, so it fits in a single
			// Feed.
			int count = PacketParser.BUFFER_SIZE / packet.Size;
			byte[] wire = Wire(Enumerable.Repeat(packet, count).ToArray());
			PacketParser parser = new PacketParser();

			parser.Feed(wire, wire.Length);

			for (int idx = 0; idx < count; idx++)
				AssertSame(packet, parser.Next());
			Assert.Null(parser.Next());
		}
	}
}
