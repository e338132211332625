using System;
using Elnolor.Sytera.Util;

namespace Elnolor.Sytera
{
	public class PacketParser
	{
		#region Public Constants (1) 

		public const int BUFFER_SIZE = 4096;

		#endregion Public Constants 

		#region Private Fields (2) 

		private byte[] m_Buffer = new byte[BUFFER_SIZE];

		private int m_Fill;
		private int RequiredFill = 4;

		#endregion Private Fields 

		#region Private Methods (2) 

		/// <summary>
		/// Drops byte 0 and everything up to the next STX. If no STX follows, the buffer empties.
		/// </summary>
		private void RealignBuffer()
		{
			int src = 1;
			for (; src < m_Fill && m_Buffer[src] != Packet.STX; src++) {}

			int dst = 0;

			for (; src < m_Fill; )
			{
				m_Buffer[dst] = m_Buffer[src];
				src++; dst++;
			}

			m_Fill = dst;
		}

		private bool ValidHeaderWaiting()
		{
			// Needs at least 4 bytes. It checks STX, a known priority byte, and a data size of at
			// most 8.
			return m_Buffer[0] == Packet.STX && (m_Buffer[3] & 0x0f) <= 8 && (m_Buffer[1] == (byte)PacketPriority.Low || m_Buffer[1] == (byte)PacketPriority.High);
		}

		private bool ValidBodyWaiting()
		{
			int size = 6 + (m_Buffer[3] & 0x0F);
			return m_Buffer[size - 1] == Packet.ETX && m_Buffer[size - 2] == Checksum.Crc8(m_Buffer, size - 3);
		}

		/// <summary>
		/// Copies the packet's fields, then shifts the remaining bytes to the front of the buffer.
		/// </summary>
		private Packet ExtractPacket()
		{
			Packet packet = new Packet();

			packet.Priority = m_Buffer[1] == (byte)PacketPriority.High ? PacketPriority.High : PacketPriority.Low;
			packet.Address = m_Buffer[2];
			packet.Rtr = (m_Buffer[3] & 0x40) == 0x40;
			packet.DataSize = m_Buffer[3] & 0x0F;

			for (int idx = 0; idx < packet.DataSize; idx++)
				packet[idx] = m_Buffer[4 + idx];

			// pop this message of the buffer
			int src = packet.Size;
			int dst = 0;

			while (src < m_Fill) {
				m_Buffer[dst] = m_Buffer[src];
				src++;
				dst++;
			}

			m_Fill -= packet.Size;

			return packet;
		}

		#endregion Private Methods 

		#region Public Methods (3)

		public void Feed(byte[] data, int size)
		{
			// Checks only the size bytes that are added, not the whole source array.
			if (size + m_Fill > BUFFER_SIZE)
				throw new OverflowException();

			for (int idx = 0; idx < size; idx++)
				m_Buffer[m_Fill + idx] = data[idx];

			m_Fill += size;
		}

		/// <summary>
		/// Returns at most one packet per call and null when more bytes are needed. A failed
		/// checksum realigns to the next STX and goes on with the bytes that are left.
		/// </summary>
		public Packet Next()
		{
			Packet nextPacket = null;

			while (m_Fill >= RequiredFill && !ValidHeaderWaiting()) {
					RealignBuffer();
			}

			if (m_Fill >= RequiredFill && ValidHeaderWaiting()) {
				// RequiredFill stays at the full packet length until that packet is extracted or
				// dropped, so partial packets wait for more bytes.
				RequiredFill = 6 + (m_Buffer[3] & 0x0F);
				
				if (m_Fill >= RequiredFill) {

					if (ValidBodyWaiting()) {
						nextPacket = ExtractPacket();
						RequiredFill = 4;
					} else {
						RealignBuffer();
						RequiredFill = 4;
						return Next();
					}
				}
			}

			return nextPacket;
		}

		#endregion Public Methods 
	}
}
