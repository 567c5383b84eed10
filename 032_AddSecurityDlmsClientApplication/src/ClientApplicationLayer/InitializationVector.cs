using System;
using System.Collections.Generic;
using System.Linq;

namespace Add.Security.Dlms.ClientApplicationLayer
{
	/// <summary>
	/// Реализует <see href="https://dlms.ru/_media/news/2015/SyntherSecurityACrossTheFutureDlmsStandardsMs.pdf"> вектор инициализации на оснве системного имени сервера
	/// и значения счетчика блоков</see>, применемый как аргумент GCM алгоритма.<br />Инициализация вектора инициализации в текущей реализации производится только конструктором.
	/// </summary>
	public class InitializationVector
	{
		/// <summary>
		/// Computed once in the constructor. Changing SystemTytle or FrameCounter afterwards
		/// affects neither ToArray nor ToString.
		/// </summary>
		readonly byte[] _array;
		private const byte SYSTEM_TITLE_LENGTH = 8;
		private const byte SIZE_OF_UINT = 4;

		/// <summary>
		/// Системное имя сервера. Например, серийный номер сервера в ASCII-кодировке.
		/// </summary>
		public IEnumerable<byte> SystemTytle { get; set; }

		/// <summary>
		/// Счетчик блоков
		/// </summary>
		public uint FrameCounter { get; set; }

		/// <summary>
		/// Создает объект инициализационного вектора приложения DLMS/COSEM.
		/// </summary>
		/// <param name="systemTytle">Системное имя сервера. Например, серийный номер сервера в ASCII-кодировке.</param>
		/// <param name="frameCounter">Счетчик блоков</param>
		public InitializationVector(IEnumerable<byte> systemTytle, uint frameCounter)
		{
			SystemTytle = systemTytle;
			FrameCounter = frameCounter;
			_array = ToArray(SystemTytle, FrameCounter);
		}

		/// <summary>
		/// Получает вектор инициализации в виде одномерного массива байт.
		/// </summary>
		/// <returns>Вектор инициализации в виде одномерного массива байт.</returns>
		public byte[] ToArray()
		{
			// Returns the internal array itself, so writes by a caller change this vector.
			return _array;
		}

		/// <summary>
		/// Формирует одномерный массив байт из системного имени сервера и значения блока.
		/// </summary>
		/// <param name="systemTytle">Системное имя сервера. Например, серийный номер сервера в ASCII-кодировке.</param>
		/// <param name="frameCounter">Счетчик блоков</param>
		/// <returns>Вектор инициализации в виде одномерного массива байт.</returns>
		public static byte[] ToArray(IEnumerable<byte> systemTytle, uint frameCounter)
		{
			// The system title must be exactly 8 bytes. Count() enumerates the sequence, and a
			// null title throws ArgumentNullException.
			if (systemTytle.Count() != SYSTEM_TITLE_LENGTH)
			{ throw new ArgumentException(string.Format("Length of {0} must be {1}", nameof(systemTytle), SYSTEM_TITLE_LENGTH)); }
			var res = new List<byte>(SYSTEM_TITLE_LENGTH + SIZE_OF_UINT);
			res.AddRange(systemTytle);
			// The counter is written big-endian after the title, giving 12 bytes in total. For
			// example, 0x00000102 puts 00 00 01 02 at offsets 8 to 11.
			res.AddRange(BitConverter.GetBytes(frameCounter).Reverse());
			return res.ToArray();
		}

		/// <summary>
		/// Инициализирует <see cref="String">строку</see>  в соответствии с текущим состоянием объекта
		/// </summary>
		/// <returns>Строка в виде {iv[12]}, размещенная в виде 16-ричных символов, разбитых пробелами</returns>
		public override string ToString()
		{
			// Gives "0x" and 24 uppercase hex digits with no separators between bytes.
			return $"0x{string.Join("", Array.ConvertAll(_array, new Converter<byte, string>((x) => { return x.ToString("X2"); } )).ToArray())}";
		}
	}
}
