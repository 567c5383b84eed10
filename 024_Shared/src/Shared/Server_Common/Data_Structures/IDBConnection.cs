/*
 * Declares a connection contract whose only member redeclares object's ToString.
 */
namespace Add.Interfaces
{
	public interface IDBConnection
	{
	    string ToString();
	}
}
