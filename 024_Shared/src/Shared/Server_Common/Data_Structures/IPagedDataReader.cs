namespace Add.Interfaces
{
	/// <summary>
	/// Provides methods for getting sets of data from source
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public interface IPagedDataReader<T>
	{
		int Count { get; }
		/// <summary>
		/// offset counts items, not pages, and count is the most to return. Count gives the total.
		/// </summary>
		T[] GetPage(int offset, int count);
	}
}
