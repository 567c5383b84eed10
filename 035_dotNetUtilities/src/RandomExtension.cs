/*
 * Builds a string of size characters, each drawn from the letters and digits in CHARS.
 */
using System;

namespace Add.Utilities
{
	public static class RandomExtension
	{
		private const string CHARS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
		public static string NextString(this Random random, int size)
		{
			var s = new char[size];
			for (var i = 0; i < size; i++) 
				s[i] = CHARS[random.Next(CHARS.Length)];
			return new string(s);
		} 
	}
}
