using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MeterStandIn
{
	/// <summary>
	/// The stand-in's settings: a plain text file of "Name = value" lines ('#' starts a comment).
	/// Numbers are decimal, or hex with 0x; every setting has a default.
	/// </summary>
	public sealed class Settings
	{
		private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public static Settings Load(string path)
		{
			var s = new Settings();
			if (path == null)
				return s;
			foreach (var raw in File.ReadAllLines(path))
			{
				var line = raw.Split('#')[0].Trim();
				if (line.Length == 0)
					continue;
				var eq = line.IndexOf('=');
				if (eq <= 0)
					throw new FormatException("Bad settings line: " + raw);
				s._values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
			}
			return s;
		}

		public string Text(string name, string defaultValue)
		{
			string v;
			return _values.TryGetValue(name, out v) ? v : defaultValue;
		}

		public int Int(string name, int defaultValue)
		{
			string v;
			if (!_values.TryGetValue(name, out v))
				return defaultValue;
			return v.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
				? int.Parse(v.Substring(2), NumberStyles.HexNumber)
				: int.Parse(v, CultureInfo.InvariantCulture);
		}
	}
}
