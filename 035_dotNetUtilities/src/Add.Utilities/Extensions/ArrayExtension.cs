namespace Add.Utilities.Extensions
{
	public static class ArrayExtension
	{
		/// <summary>
		/// Возвращает массив длины length: исходные байты, дополненные в конце значением value
		/// </summary>
		public static byte[] FillEnd(this byte[] array, int length, byte value)
		{
			var result = new byte[length];
			int count = array.Length < length ? array.Length : length;
			System.Buffer.BlockCopy(array, 0, result, 0, count);
			for (int i = count; i < length; i++)
			{
				result[i] = value;
			}
			return result;
		}
	}
}
