/*
 * Base contract many services here extend, exposing a string UniqueID.
 */
namespace Add.Interfaces
{
	public interface IUniqueService
	{
		string UniqueID { get; }
	}
}
