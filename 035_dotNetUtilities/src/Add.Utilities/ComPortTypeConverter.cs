using System;
using System.ComponentModel;
using System.Globalization;
using System.IO.Ports;
using System.Linq;

namespace Add.Utilities
{
	/// <summary>
	/// A COM port number shown and entered as "COMn" (or n); the present ports are the standard values.
	/// </summary>
	public class ComPortTypeConverter : Int32Converter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var text = value as string;
			if (text != null && text.Trim().StartsWith("COM", StringComparison.OrdinalIgnoreCase))
				value = text.Trim().Substring(3);
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is int)
				return "COM" + ((int)value).ToString(CultureInfo.InvariantCulture);
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			return new StandardValuesCollection(SerialPort.GetPortNames()
				.Where(n => n.StartsWith("COM", StringComparison.OrdinalIgnoreCase))
				.Select(n => n.Substring(3)).Where(n => n.All(char.IsDigit)).Select(int.Parse).ToArray());
		}
	}

	/// <summary>
	/// <see cref="ComPortTypeConverter"/> for an optional port: an empty text is no port (null).
	/// </summary>
	public class ComPortNullableTypeConverter : ComPortTypeConverter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var text = value as string;
			if (text != null && text.Trim().Length == 0)
				return null;
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value == null)
				return string.Empty;
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
