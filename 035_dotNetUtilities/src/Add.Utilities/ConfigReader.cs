/*
 * Reads an XML file made of Config/Module elements, each with a ModuleName attribute and Parameter
 * children with a Name attribute, into a two-level dictionary: module name, then parameter name,
 * then trimmed text. The typed getters look a value up in that dictionary and parse it. They
 * return the caller's default only when the module or parameter is absent; a value that is present
 * but malformed makes the parse throw. The list and XML getters instead walk the XmlDocument kept
 * from loading. So they give empty results or null when the reader was built from a dictionary, by
 * a derived class, or from a file that did not exist.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;

namespace Add.Utilities
{
	public class ConfigReader : IConfigReader
	{
		private readonly string _fileName;
		/// <summary>
		/// Set only when the file existed at construction; it stays null for the other
		/// constructors, which makes every XML-walking getter return an empty list or null.
		/// </summary>
		private XmlDocument _document;
		/// <summary>
		/// Protected so derived classes using the parameterless constructor can fill it themselves;
		/// keys at both levels use the default case-sensitive string comparison.
		/// </summary>
		protected Dictionary<string, Dictionary<string, string>> _storage = new Dictionary<string, Dictionary<string, string>>();

		public ConfigReader(string fileName)
		{
			_fileName = fileName;
			// A missing file is not an error: LoadFile returns early and every lookup answers with
			// its default.
			LoadFile();
		}

		public ConfigReader(IDictionary<string, Dictionary<string, string>> storage)
		{
			// Only the outer dictionary is copied; the inner parameter dictionaries are the
			// caller's own objects, so later changes to them show through this reader.
			_storage = new Dictionary<string, Dictionary<string, string>>(storage);
		}

		protected ConfigReader()
		{
			_storage = new Dictionary<string, Dictionary<string, string>>();
		}

		private void LoadFile()
		{
			if (!File.Exists(_fileName))
			{
				return;
			}

			_document = new XmlDocument();
			// A null resolver keeps the parser from fetching external DTDs or entities named in
			// the file.
			_document.XmlResolver = null;
			_document.Load(_fileName);

			// Only Module elements directly under a root Config element are read; a file of any
			// other shape leaves storage empty.
			XmlNodeList nodeList = _document.SelectNodes("Config/Module");
			if (nodeList == null)
			{
				return;
			}

			foreach (XmlNode node in nodeList)
			{
				if (node.Attributes != null)
				{
					var moduleName = node.Attributes.GetNamedItem("ModuleName").Value;
					// Module names are compared untrimmed and case-sensitive; a second section
					// with the same name aborts the constructor with InvalidOperationException.
					if (_storage.ContainsKey(moduleName))
					{
						throw new InvalidOperationException(string.Format("Duplicate configuration section for module \"{0}\".", moduleName));
					}

					var moduleData = new Dictionary<string, string>();

					XmlNodeList parameterNodes = node.SelectNodes("Parameter");
					if (parameterNodes != null)
					{
						foreach (XmlNode paramNode in parameterNodes)
						{
							if (paramNode.Attributes != null)
							{
								// Names and values are trimmed, so a Parameter named " Port " with
								// text " 80 " is stored as Port -> 80. A Parameter that holds Item
								// children is stored too, but only with its text content; the Item
								// attributes are read later from _document.
								var param = paramNode.Attributes.GetNamedItem("Name").Value.Trim();
								var value = paramNode.InnerText.Trim();

								// Duplicates are found after trimming, so "Port" and " Port" in
								// one module collide.
								if (moduleData.ContainsKey(param))
								{
									throw new InvalidOperationException(string.Format("Duplicate parameter \"{0}\" for module \"{1}\".", param, moduleName));
								}

								moduleData.Add(param, value);
							}
						}

						_storage.Add(moduleName, moduleData);
					}
				}
			}
		}

		#region Implementation of IConfigReader

		public bool Exists(string module, string parameter)
		{
			// True only when both levels exist; it says nothing about whether the value will
			// parse.
			return _storage.ContainsKey(module) && _storage[module].ContainsKey(parameter);
		}

		public virtual string GetString(string module, string parameter, string defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			// Returned as stored, already trimmed and not parsed.
			return _storage[module][parameter];
		}

		public virtual sbyte GetInt8(string module, string parameter, sbyte defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			// The invariant culture makes parsing independent of machine settings. A value outside
			// -128..127, such as "200", throws OverflowException instead of yielding defaultValue,
			// and each integer getter below does the same for its own range.
			return SByte.Parse(_storage[module][parameter], CultureInfo.InvariantCulture);
		}

		public virtual short GetInt16(string module, string parameter, short defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			return Int16.Parse(_storage[module][parameter], CultureInfo.InvariantCulture);
		}

		public virtual int GetInt32(string module, string parameter, int defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			return Int32.Parse(_storage[module][parameter], CultureInfo.InvariantCulture);
		}

		public virtual long GetInt64(string module, string parameter, long defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			return Int64.Parse(_storage[module][parameter], CultureInfo.InvariantCulture);
		}

		public virtual byte GetUInt8(string module, string parameter, byte defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			// Byte range is 0..255, so "-1" or "256" throws.
			return Byte.Parse(_storage[module][parameter], CultureInfo.InvariantCulture);
		}

		public virtual ushort GetUInt16(string module, string parameter, ushort defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			return UInt16.Parse(_storage[module][parameter], CultureInfo.InvariantCulture);
		}

		public virtual uint GetUInt32(string module, string parameter, uint defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			return UInt32.Parse(_storage[module][parameter], CultureInfo.InvariantCulture);
		}

		public virtual ulong GetUInt64(string module, string parameter, ulong defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			return UInt64.Parse(_storage[module][parameter], CultureInfo.InvariantCulture);
		}

		public virtual float GetFloat(string module, string parameter, float defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			// Under the invariant culture the decimal point is '.', and ',' is read as a thousands
			// separator, so "1,5" parses as 15 rather than 1.5.
			return Single.Parse(_storage[module][parameter], CultureInfo.InvariantCulture);
		}

		public virtual double GetDouble(string module, string parameter, double defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			// Same parsing rules as GetFloat: "2.5" is 2.5 on any machine.
			return Double.Parse(_storage[module][parameter], CultureInfo.InvariantCulture);
		}

		public virtual bool GetBoolean(string module, string parameter, bool defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			// Boolean.Parse takes "true" or "false" in any letter case, with surrounding spaces
			// allowed; "1" or "yes" throws FormatException.
			return Boolean.Parse(_storage[module][parameter]);
		}

		public virtual IPAddress GetIPAddress(string module, string parameter, IPAddress defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			return IPAddress.Parse(_storage[module][parameter]);
		}

		public virtual TimeSpan GetTimeSpan(string module, string parameter, TimeSpan defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			// Parsed with the current culture; "00:01:30" gives 90 seconds and "1.02:00:00" gives
			// one day and two hours.
			return TimeSpan.Parse(_storage[module][parameter]);
		}

		public virtual byte[] GetBytes(string module, string parameter, byte[] defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
            {
                return defaultValue;
            }

            var value = _storage[module][parameter];
            // Spaces, tabs and line breaks are removed first, so "0A FF\r\n10" becomes "0AFF10".
            // That is then read two hex digits at a time as 0x0A, 0xFF, 0x10.
            value = value.Replace(" ", string.Empty).Replace("\t", string.Empty).Replace("\n", string.Empty).Replace("\r", string.Empty);
            var result = new List<byte>();
            for (int i = 0; i < value.Length / 2; i++)
            {
                result.Add(Byte.Parse(value.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            }

            return result.ToArray();
		}

		public virtual bool[] GetBools(string module, string parameter, bool[] defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			var chars = _storage[module][parameter].ToCharArray();
			var result = new bool[chars.Length];
			for (int i = 0; i < result.Length; i++)
            {
                // Each character is one flag: '-' is false and any other character, a space
                // included, is true, so "x-x" gives true, false, true.
                result[i] = chars[i] != '-';
            }

			return result;
		}

		public virtual int[] GetIntegers(string module, string parameter, int[] defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			// Whitespace is stripped and empty entries dropped, so "1, 2,,\n3" yields 1, 2, 3. An
			// empty stored value gives an empty array, not defaultValue.
			var split = _storage[module][parameter].Replace(" ", string.Empty).Replace("\t", string.Empty).Replace("\n", string.Empty).Replace("\r", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			var result = new int[split.Length];
			for (int i = 0; i < split.Length; i++)
            {
                result[i] = int.Parse(split[i]);
            }

			return result;
		}

		public T GetEnum<T>(string module, string parameter, T defaultValue)
		{
			if (!_storage.ContainsKey(module))
			{
				return defaultValue;
			}

			if (!_storage[module].ContainsKey(parameter))
			{
				return defaultValue;
			}

			// Name matching ignores case, and Enum.Parse also accepts numeric text or comma-joined
			// names for flags; if T is not an enum type this throws ArgumentException.
			return (T)Enum.Parse(typeof(T), _storage[module][parameter], true);
		}

	    public Dictionary<string, string> GetParameters(string module)
	    {
            if (!_storage.ContainsKey(module))
			{
				return null;
			}

            // Returns the live inner dictionary, not a copy, so a caller that edits it changes
            // what later getters return; an unknown module gives null, not an empty dictionary.
            return _storage[module];
	    }

        public virtual List<string> GetStringList(string module, string param, List<string> defaultValue)
		{
			var result = GetStringList(module, param);
			// The default is used whenever no Item values were found. That includes a parameter
			// that exists but has no Item children, and any reader without a loaded document.
			if (result.Count > 0)
			{
				return result;
			}

			return defaultValue;
		}

		/// <summary>
		/// Gets the list of values specified in the config file. All child nodes of node pointed by <paramref name="param" />
		/// due to specificated <paramref name="module">module</paramref> will be analized. Each of them will be added to
		/// the output list with it's "Value" attribute value.
		/// </summary>
		public virtual List<string> GetStringList(string module, string param)
		{
			// Reads from _document rather than _storage because Item values live in attributes
			// that LoadFile does not keep.
			var result = new List<string>();

			if (_document == null)
			{
				return result;
			}

			XmlNodeList moduleNodeList = _document.SelectNodes("Config/Module");
			if (moduleNodeList == null)
			{
				return result;
			}

			foreach (XmlNode node in moduleNodeList)
			{
				// Module names must match exactly, while parameter names from the file are trimmed
				// and param is not. LoadFile rejected duplicate modules and parameters, so at most
				// one parameter contributes items.
				if (node.Attributes != null && node.Attributes.GetNamedItem("ModuleName").Value == module)
				{
					XmlNodeList parameterNodeList = node.SelectNodes("Parameter");
					if (parameterNodeList != null)
					{
						foreach (XmlNode parameterNode in parameterNodeList)
						{
							if (parameterNode.Attributes != null && parameterNode.Attributes.GetNamedItem("Name").Value.Trim() == param)
							{
								XmlNodeList itemNodeList = parameterNode.SelectNodes("Item");
								if (itemNodeList != null)
								{
									foreach (XmlNode itemNode in itemNodeList)
									{
										if (itemNode.Attributes != null)
										{
											// For Items with Value "a" then "b", the list is a, b,
											// in document order.
											result.Add(itemNode.Attributes.GetNamedItem("Value").Value);
										}
									}
								}
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the list of types specified in the config file. All child nodes of node pointed by <paramref name="param" />
		/// due to specificated <paramref name="module">module</paramref> will be analized. Each of them will be added to
		/// the output list with it's "Value" attribute value parsed as <see cref="Type"/>.
		/// </summary>
		public List<Type> GetTypesList(string module, string param)
		{
			var result = new List<Type>();
		    
			if (_document == null)
			{
				return result;
			}

			XmlNodeList moduleNodeList = _document.SelectNodes("Config/Module");
			if (moduleNodeList == null)
			{
				return result;
			}

			foreach (XmlNode node in moduleNodeList)
			{
				if (node.Attributes != null && node.Attributes.GetNamedItem("ModuleName").Value == module)
				{
					XmlNodeList parameterNodeList = node.SelectNodes("Parameter");
					if (parameterNodeList != null)
					{
						foreach (XmlNode parameterNode in parameterNodeList)
						{
							if (parameterNode.Attributes != null && parameterNode.Attributes.GetNamedItem("Name").Value.Trim() == param)
							{
								XmlNodeList itemNodeList = parameterNode.SelectNodes("Item");
								if (itemNodeList != null)
								{
									foreach (XmlNode itemNode in itemNodeList)
									{
										if (itemNode.Attributes != null)
										{
											// With throwOnError false an unresolvable name returns
											// null and is skipped silently. Types outside this
											// assembly and the core library need an
											// assembly-qualified name.
											var type = Type.GetType(itemNode.Attributes.GetNamedItem("Value").Value, false);
										    if (type != null)
										    {
                                                result.Add(type);
										    }
										}
									}
								}
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the list of attributes specified in the config file. Each node represents a dictionary (hashtable)
		/// of attributes due to current <paramref name="module"/> and <paramref name="parameter"/> in config.
		/// </summary>
		public List<Dictionary<string, string>> GetListWithAttribs(string module, string parameter)
		{
			var result = new List<Dictionary<string, string>>();

			if (_document == null)
			{
				return result;
			}

			XmlNodeList moduleNodeList = _document.SelectNodes("Config/Module");
			if (moduleNodeList == null)
			{
				return result;
			}

			foreach (XmlNode node in moduleNodeList)
			{
				if (node.Attributes != null && node.Attributes.GetNamedItem("ModuleName").Value == module)
				{
					XmlNodeList parameterNodeList = node.SelectNodes("Parameter");
					if (parameterNodeList != null)
					{
						foreach (XmlNode parameterNode in parameterNodeList)
						{
							if (parameterNode.Attributes != null && parameterNode.Attributes.GetNamedItem("Name").Value.Trim() == parameter)
							{
								XmlNodeList itemNodeList = parameterNode.SelectNodes("Item");
								if (itemNodeList != null)
								{
									foreach (XmlNode itemNode in itemNodeList)
									{
										// A new dictionary is made per Item, so an Item with no
										// attributes still adds an empty entry and list positions
										// match Item order. An Item with Key="a" Value="1" gives
										// Key -> a, Value -> 1.
										var attributes = new Dictionary<string, string>();
										if (itemNode.Attributes != null)
										{
											foreach (XmlAttribute attribute in itemNode.Attributes)
											{
												attributes.Add(attribute.Name, attribute.Value);
											}
										}

										result.Add(attributes);
									}
								}
							}
						}
					}
				}
			}

			return result;
		}

		public virtual string GetXml(string module, string param)
		{
			if (_document == null)
			{
				return null;
			}

			XmlNodeList moduleNodeList = _document.SelectNodes("Config/Module");
			if (moduleNodeList == null)
			{
				return null;
			}

			foreach (XmlNode node in moduleNodeList)
			{
				if (node.Attributes != null && node.Attributes.GetNamedItem("ModuleName").Value == module)
				{
					XmlNodeList parameterNodeList = node.SelectNodes("Parameter");
					if (parameterNodeList != null)
					{
						foreach (XmlNode parameterNode in parameterNodeList)
						{
							if (parameterNode.Attributes != null && parameterNode.Attributes.GetNamedItem("Name").Value.Trim() == param)
							{
								// Returns the raw markup inside the first matching Parameter,
								// child elements and text included, without trimming.
								return parameterNode.InnerXml;
							}
						}
					}
				}
			}

			return null;
		}

		#endregion
	}
}
