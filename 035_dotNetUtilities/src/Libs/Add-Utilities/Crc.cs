using System.Collections.Generic;

namespace Add.Utilities
{
	/// <summary>
	/// Класс для расчета контрольной суммы проверки.
	/// http://www.ccsinfo.com/forum/viewtopic.php?t=23938
	/// http://www.gaw.ru/html.cgi/txt/doc/crc/index.htm
	/// </summary>
	public static class Crc
	{
		/// <summary>
		/// Расчет контрольной суммы crc8.
		/// </summary>
		/// <param name="buf">Буфер для расчета контрольной суммы.</param>
		/// <returns>Контрольная сумма.</returns>
		public static byte Crc8(IEnumerable<byte> buf)
		{
			return Crc8((byte)0, buf);
		}

		public static byte Crc8(byte[] buf, int offs, int len)
		{
			return Crc8((byte)0, buf, offs, len);
		}

		/// <summary>
		/// The reflected CRC-8 reads each byte least significant bit first. startValue lets a
		/// checksum carry on across several chunks. Empty input returns startValue unchanged.
		/// </summary>
		public static byte Crc8(byte startValue, IEnumerable<byte> buf)
		{
			byte crc = startValue;

			foreach (byte b in buf)
			{
				byte inbyte = b;
				for (byte i = 0; i < 8; i++)
				{
					// The feedback bit (low bit of crc XOR the input bit) is put in bit 7, so the
					// right shift below brings it back in as the top bit.
					byte mix = (byte)(((crc ^ inbyte) & 0x01) << 7);
					if (mix != 0)
						crc ^= 0x18;
					crc = (byte)((crc >> 1) | mix);
					inbyte >>= 1;
				}
			}
			return crc;
		}

		public static byte Crc8(byte startValue, byte[] buf, int offs, int len)
		{
			byte crc = startValue;

			// offs .. offs+len-1 must lie inside buf, or buf[i] throws IndexOutOfRangeException.
			// len 0 returns startValue.
			for (int i = offs; i < offs + len; i++)
			{
				byte inbyte = buf[i];
				for (byte j = 0; j < 8; j++)
				{
					byte mix = (byte)(((crc ^ inbyte) & 0x01) << 7);
					if (mix != 0)
						crc ^= 0x18;
					crc = (byte)((crc >> 1) | mix);
					inbyte >>= 1;
				}
			}
			return crc;
		}

		/// <summary>
		/// Расчет контрольной суммы crc16.
		/// </summary>
		/// <param name="buf">Буфер для расчета контрольной суммы.</param>
		/// <returns>Контрольная сумма.</returns>
		public static ushort Crc16(IEnumerable<byte> buf)
		{
			return Crc16((ushort)0, buf);
		}

		public static ushort Crc16(byte[] buf, int offs, int len)
		{
			return Crc16((ushort)0, buf, offs, len);
		}

		public static ushort Crc16(ushort startValue, IEnumerable<byte> buf)
		{
			ushort crc = startValue;

			foreach (byte b in buf)
			{
				// This is MSB-first CRC-16 with polynomial 0x8005 and no final XOR. Each byte goes
				// into the high byte and is shifted out over the next 8 steps.
				crc ^= (ushort)(b << 8);
				for (int j = 0; j < 8; j++)
				{
					if ((crc & 0x8000) > 0)
						crc = (ushort)((crc << 1) ^ 0x8005);
					else
						crc = (ushort)(crc << 1);
				}
			}

			return crc;
		}

		public static ushort Crc16(ushort startValue, byte[] buf, int offs, int len)
		{
			ushort crc = startValue;

			for (int i = offs; i < offs + len; i++)
			{
				byte b = buf[i];
					crc ^= (ushort)(b << 8);
				for (int j = 0; j < 8; j++)
				{
					if ((crc & 0x8000) > 0)
						crc = (ushort)((crc << 1) ^ 0x8005);
					else
						crc = (ushort)(crc << 1);
				}
			}

			return crc;
		}

		/// <summary>
		/// Расчет контрольной суммы reflected crc16.
		/// </summary>
		/// <param name="buf">Буфер для расчета контрольной суммы.</param>
		/// <returns>Контрольная сумма.</returns>
		public static ushort Crc16Ref(IEnumerable<byte> buf)
		{
			return Crc16Ref((ushort)0, buf);
		}

		/// <summary>
		/// Расчет контрольной суммы reflected crc16.
		/// </summary>
		/// <param name="buf">Буфер для расчета контрольной суммы.</param>
		/// <param name="offs">Смещение.</param>
		/// <param name="len">Длина буфера для расчета.</param>
		/// <returns>Контрольная сумма.</returns>
		public static ushort Crc16Ref(byte[] buf, int offs, int len)
		{
			return Crc16Ref((ushort)0, buf, offs, len);
		}

		/// <summary>
		/// Расчет контрольной суммы reflected crc16.
		/// </summary>
		/// <param name="buf">Буфер для расчета контрольной суммы.</param>
		/// <returns>Контрольная сумма.</returns>
		public static ushort Crc16Ref(ushort startValue, IEnumerable<byte> buf)
		{
			ushort c = startValue;

			foreach (byte b in buf)
			{
				// Only the low byte of c meets the input byte. q becomes that byte's table-free
				// remainder, using 0xA001, the bit-reversed 0x8005. The high byte of c then shifts
				// down into it.
				ushort q = (ushort)((b ^ c) & 0xff);
				for (int j = 0; j < 8; j++)
				{
					if ((q & 1) > 0)
					{
						q >>= 1;
						q ^= 0xA001;
					}
					else
						q >>= 1;
				}
				c = (ushort)((c >> 8) ^ q);
			}

			return c;
		}

		public static ushort Crc16Ref(ushort startValue, byte[] buf, int offs, int len)
		{
			ushort c = startValue;

			for (int i = offs; i < offs + len; i++)
			{
				ushort q = (ushort)((buf[i] ^ c) & 0xff);
				for (int j = 0; j < 8; j++)
				{
					if ((q & 1) > 0)
					{
						q >>= 1;
						q ^= 0xA001;
					}
					else
						q >>= 1;
				}
				c = (ushort)((c >> 8) ^ q);
			}

			return c;
		}

	}
}
