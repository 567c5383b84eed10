using System.ComponentModel;

namespace Add.Utilities
{
	/// <summary>
	/// A COM port number (the type converter that the transport configs name).
	/// </summary>
	public class ComPortTypeConverter : Int32Converter
	{
	}

	/// <summary>
	/// <see cref="ComPortTypeConverter"/> for an optional port.
	/// </summary>
	public class ComPortNullableTypeConverter : ComPortTypeConverter
	{
	}
}
