/*
 * Two storage scopes; User shares LocalApplicationData's underlying value, so they compare equal.
 */
namespace Add.SecureStorage
{
	public enum SecureStorageMode
	{
		CommonApplicationData,
		LocalApplicationData,
		User = LocalApplicationData
	}
}
