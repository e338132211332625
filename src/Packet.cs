/*
 * Holds one bus frame in a fixed 14-byte array laid out as it goes on the wire. Byte 0 is STX,
 * byte 1 the priority, byte 2 the address and byte 3 the flags, with the data length in the low
 * four bits and RTR in bit 0x40. Up to eight data bytes follow, then a check byte and ETX.
 * Properties read and write these bytes directly; Pack fills in the framing bytes and Clone copies
 * the frame.
 */
using System;
using Elnolor.Sytera.Util;

namespace Elnolor.Sytera
{
	public class Packet : ICloneable
	{
		#region Public Constants (3) 

		/// <summary>
		/// Six framing bytes plus eight data bytes at most.
		/// </summary>
		public const int MAX_PACKET_SIZE = 14;
		public const byte STX = 0x0f;
		public const byte ETX = 0x04;

		#endregion Public Constants 

		#region Constructors (6) 

		public Packet()
			: this(0)
		{
		}
		public Packet(int address)
			: this(address, PacketPriority.High)
		{
		}

		public Packet(int address, PacketPriority priority)
			: this(address, priority, 0)
		{
		}

		public Packet(int address, PacketPriority priority, int dataSize)
			: this(address, priority, dataSize, false)
		{
		}

		private byte[] rawPacket = new byte[MAX_PACKET_SIZE];

		public Packet(int address, PacketPriority priority, int dataSize, bool rtr)
		{
			Address = address;
			Priority = priority;
			DataSize = dataSize;
			Rtr = rtr;
		}

		#endregion Constructors 

		#region Public Properties (6) 

		public int Address
		{
			get { return rawPacket[2]; }
			set
			{
				if (value < 0 || value > 0xFF)
					throw new ArgumentOutOfRangeException("Address", Address, "Valid address range between 0 and 255.");
				rawPacket[2] = (byte)value;
			}
		}

		public int DataSize
		{
			get { return rawPacket[3] & 0x0F; }
			set
			{
				if (value < 0 || value > 8)
					throw new ArgumentOutOfRangeException("DataSize", DataSize, "Invalid datasize. Value must range between 0 and 8.");
				rawPacket[3] = (byte)(rawPacket[3] & 0xF0 | value);
			}
		}

		/// <summary>
		/// Example: DataSize 2 gives 8 bytes, from STX through ETX.
		/// </summary>
		public int Size
		{
			get { return DataSize + 6; }
		}


		public PacketPriority Priority               // 1
		{
			// Any byte other than High's value reads back as Low.
			get { return rawPacket[1] == (byte)PacketPriority.High ? PacketPriority.High : PacketPriority.Low; }
			set { rawPacket[1] = (byte)(value == PacketPriority.High ? PacketPriority.High : PacketPriority.Low); }
		}

		public bool Rtr
		{
			get { return (rawPacket[3] & 0x40) == 0x40; }
			set
			{
				if (value) 
					rawPacket[3] |= 0x40;
				else
					rawPacket[3] &= 0x0F;
			}
		}

		public byte this[int idx]
		{
			// Index 0 is the first data byte, at array position 4.
			get { return rawPacket[4 + idx]; }
			set { rawPacket[4 + idx] = value; }
		}

		#endregion Public Properties 

		#region Public Methods (4) 

		public int  Command
		{
			get
			{
				if (DataSize <= 0)
					throw new ArgumentOutOfRangeException("Packet does not contain a command byte.");
				return this[0];
			}
			set
			{
				if (DataSize <= 0)
					throw new ArgumentOutOfRangeException("Packet does not contain a command byte.");
				this[0] = (byte)value;
			}
		}

		public bool HasCommand()
		{
			return this.DataSize >= 1;
		}

		public byte[] Pack()
		{
			// set header to STX character 
			rawPacket[0] = STX;
			// With Size 8, ETX goes to index 7 and the check byte to index 6, computed over
			// indices 0 through 5.
			rawPacket[Size - 1] = ETX;
			rawPacket[Size - 2] = Checksum.Crc8(rawPacket, Size - 3);

			// Returns the internal array, not a copy; only its first Size bytes form the frame.
			return rawPacket;
		}

		public object Clone()
		{
			Packet clone = new Packet();

			// Copying Size bytes includes the header, so the clone's default address and priority
			// are overwritten.
			for (int i = 0; i < Size; i++)
				clone.rawPacket[i] = rawPacket[i];

			return clone;
		}

		#endregion Public Methods 
	}
}
