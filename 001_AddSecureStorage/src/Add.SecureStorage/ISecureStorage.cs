namespace Add.SecureStorage
{
	public interface ISecureStorage
	{
		void AddRecord(string recordName, byte[] recordBytes);

		byte[] GetRecord(string recordName);

		bool DeleteRecord(string recordName);

		bool HasRecord(string recordName);
	}
}
