namespace Add.Interfaces
{
	/// <summary>
	/// Marker interface for making able a group object to have an
	/// associated information about its ID
	/// </summary>
	public interface IGroupObject
	{
		/// <summary>
		/// Has a setter as well as a getter, so the id can be assigned after the object is built.
		/// </summary>
		int ID { set; get; }
	}
}
