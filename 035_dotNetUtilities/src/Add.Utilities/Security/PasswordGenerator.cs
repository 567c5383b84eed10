using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Add.Utilities.Security
{
	/// <summary>
	/// Генерация паролей и запросов (challenge) на основе криптографического генератора
	/// </summary>
	public static class PasswordGenerator
	{
		private const string LOWERCASE = "abcdefghijklmnopqrstuvwxyz";
		private const string UPPERCASE = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		private const string NUMBERS = "0123456789";
		private const string SPECIAL = "!#$%&()*+,-./:;<=>?@[]^_{|}~";
		private const int HLS7_CTOS_LENGTH = 32;	// HLS mechanism_id(7): challenge 32..64 байт

		private static readonly RNGCryptoServiceProvider _random = new RNGCryptoServiceProvider();

		/// <summary>
		/// Запрос клиента (CtoS) для HLS7 (ECDSA)
		/// </summary>
		public static byte[] GenerateHLS7CtoS()
		{
			var result = new byte[HLS7_CTOS_LENGTH];
			_random.GetBytes(result);
			return result;
		}

		/// <summary>
		/// Пароль длиной settings.Length с не менее чем заданным числом символов каждого вида
		/// </summary>
		public static string Generate(GenerateSettings settings)
		{
			var chars = new List<char>();
			AddRandom(chars, LOWERCASE, settings.MinLowercaseCount);
			AddRandom(chars, UPPERCASE, settings.MinUppercaseCount);
			AddRandom(chars, NUMBERS, settings.MinNumbersCount);
			AddRandom(chars, SPECIAL, settings.MinSpecialCount);
			AddRandom(chars, LOWERCASE + UPPERCASE + NUMBERS + SPECIAL, settings.Length - chars.Count);

			var result = new StringBuilder(chars.Count);
			while (chars.Count > 0)
			{
				int index = CryptoRangomGenerator.Generate(0, chars.Count);
				result.Append(chars[index]);
				chars.RemoveAt(index);
			}
			return result.ToString();
		}

		private static void AddRandom(List<char> chars, string alphabet, int count)
		{
			for (int i = 0; i < count; i++)
			{
				chars.Add(alphabet[CryptoRangomGenerator.Generate(0, alphabet.Length)]);
			}
		}
	}

	/// <summary>
	/// Параметры генерации пароля
	/// </summary>
	public class GenerateSettings
	{
		public int Length { get; set; }
		public int MinLowercaseCount { get; set; }
		public int MinUppercaseCount { get; set; }
		public int MinNumbersCount { get; set; }
		public int MinSpecialCount { get; set; }
	}
}
