namespace Add
{
	/// <summary>
	/// COSEM interface class ids (class_id)
	/// </summary>
	public enum CosemClassId : ushort
	{
		Data = 1,
		Clock = 8
	}
}
