/*
 * Frames a payload as STX, the payload, '!', CR, LF, ETX and a check byte, and undoes that framing
 * after checking it. The check byte is the XOR of every byte after STX up to and including ETX.
 */
using System.Collections.Generic;
using System.Linq;

namespace Add.Iec62056_21.DirectLocalDataExchange
{
	public static class Wrapper
	{
		private const byte STX = 2;
		private const byte EXCLAMATION = 33;
		private const byte CR = 13;
		private const byte LF = 10;
		private const byte ETX = 3;
		private const int HEADER_SIZE = 1;
		/// <summary>
		/// Trailer bytes: '!', CR, LF, ETX and the check byte.
		/// </summary>
		private const int TILE_SIZE = 5;

		public static byte[] Wrap(IList<byte> buffer)
		{
			var result = new List<byte>(HEADER_SIZE + buffer.Count + TILE_SIZE) { STX };
			result.AddRange(buffer);
			result.Add(EXCLAMATION);
			result.Add(CR);
			result.Add(LF);
			result.Add(ETX);
			// For payload 0x41 the check byte is 0x41^0x21^0x0D^0x0A^0x03 = 0x64.
			result.Add(Xor(result, 1, result.Count - 1));
			return result.ToArray();
		}

		public static bool TryUnwrap(byte[] buffer, out byte[] result)
		{
			result = null;

			if (buffer == null || buffer.Length < HEADER_SIZE + TILE_SIZE)
				return false;

			// check framing
			if (buffer[0] != STX ||
				buffer[buffer.Length - TILE_SIZE] != EXCLAMATION ||
				buffer[buffer.Length - TILE_SIZE + 1] != CR ||
				buffer[buffer.Length - TILE_SIZE + 2] != LF ||
				buffer[buffer.Length - TILE_SIZE + 3] != ETX)
			{
				return false;
			}

			// check line control character
			if (Xor(buffer, 1, buffer.Length - 1) != 0)
				return false;

			// Drops STX and the five trailer bytes, so a six-byte frame yields an empty payload.
			result = buffer.Skip(HEADER_SIZE).Take(buffer.Length - 1 - TILE_SIZE).ToArray();
			return true;
		}

		private static byte Xor(IList<byte> buffer, int offset, int length)
		{
			var result = buffer[offset++];
			// length must be at least 1; the first byte seeds the result and length-1 more bytes
			// are folded in.
			while (--length > 0)
			{
				result ^= buffer[offset++];
			}
			return result;
		}
	}
}
