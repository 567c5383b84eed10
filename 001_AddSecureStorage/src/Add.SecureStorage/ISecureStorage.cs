namespace Add.SecureStorage
{
	/// <summary>
	/// Records are raw byte arrays stored and looked up by name.
	/// </summary>
	public interface ISecureStorage
	{
		void AddRecord(string recordName, byte[] recordBytes);

		byte[] GetRecord(string recordName);

		bool DeleteRecord(string recordName);

		bool HasRecord(string recordName);
	}
}

namespace Add.SecureStorage.Interface
{
	// Named by the using line of SecureStorage (030); ISecureStorage stands above, in Add.SecureStorage.
}
