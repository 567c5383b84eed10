using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Add.Lng
{
	/// <summary>
	///     Lng-файл "Loco-file".
	///     <para>
	///         This class is thread-safe on GetLngString.
	///     </para>
	/// </summary>
	/// <seealso cref="LngException"/>
	public class LngFile
	{
		#region Private Fields

		/// <summary>
		///     The name of the LNG file.
		/// </summary>
		private readonly string _lngFileName;

		/// <summary>
		///     XMLDodument in memory with LNG content.
		/// </summary>
		private XmlDocument _lngDoc;

		/// <summary>
		///     Dictionary with name and path keys and text of messages.
		/// </summary>
		private readonly Dictionary<string, string> _lngDictionary = new Dictionary<string, string>();

		/// <summary>
		///     Dictionary lock.
		/// </summary>
		private readonly object _lngDictionaryLock = new object();

		#endregion

		#region Construct and Destruct

		/// <summary>
		///     Create and open the LNG-file.
		/// </summary>
		/// <param name="lngFileName">This is full path to the file. </param>
		/// <exception cref="ArgumentNullException"> The <paramref name="lngFileName"/> is null.</exception>
		/// <exception cref="ArgumentException"> The <paramref name="lngFileName"/> is empty.</exception>
		public LngFile(string lngFileName)
		{
			if (lngFileName == null)
				throw new ArgumentNullException("lngFileName");
			// Null is already rejected above, so only the empty string reaches this check.
			if (string.IsNullOrEmpty(lngFileName))
				throw new ArgumentException("Value is empty", "lngFileName");
			_lngFileName = lngFileName;
		}

		#endregion

		#region Public Methods

		/// <summary>
		///     Create LNG.
		/// </summary>
		/// <exception cref="LngException">Problem with xml.</exception>
		public void CreateLng()
		{
			try
			{
				_lngDoc = new XmlDocument();
				// With no resolver, Load and Save do not fetch external resources such as DTDs or
				// entities.
				_lngDoc.XmlResolver = null;

				var xmlNode = _lngDoc.CreateProcessingInstruction("xml", "version='1.0' encoding='windows-1251'");
				_lngDoc.AppendChild(xmlNode);
				_lngDoc.AppendChild(_lngDoc.CreateElement("Strings"));
				_lngDoc.Save(_lngFileName);
				// Reloading leaves the document exactly as it was written. The dictionary is left
				// untouched.
				_lngDoc.Load(_lngFileName);
			}
			catch (XmlException ex)
			{
				throw new LngException("CreateLng exception", ex);
			}
			catch (IOException ex)
			{
				throw new LngException("CreateLng exception", ex);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new LngException("CreateLng exception", ex);
			}
			catch (NotSupportedException ex)
			{
				throw new LngException("CreateLng exception", ex);
			}
			catch (System.Security.SecurityException ex)
			{
				throw new LngException("CreateLng exception", ex);
			}
		}

		/// <summary>
		///     Opening the file in XMLDocument.
		/// </summary>
		/// <exception cref="LngException">Problem with xml.</exception>
		public void OpenLng()
		{
			try
			{
				_lngDoc = new XmlDocument();
				_lngDoc.XmlResolver = null;
				_lngDoc.Load(_lngFileName);

				lock (_lngDictionaryLock)
				{

					// Only the three levels under the root are read:
					// Strings/section/subSection/name. Each leaf's text is stored under
					// "section/subSection/name".
					var nodeList = _lngDoc.SelectNodes("Strings/*");
					if (nodeList != null)
					{
						foreach (XmlNode n1 in nodeList)
						{
							foreach (XmlNode n2 in n1.ChildNodes)
							{
								foreach (XmlNode n3 in n2.ChildNodes)
								{
									string path = MakeKey(n1.Name, n2.Name, n3.Name);
									string value = n3.InnerText;
									// The indexer is used so that a duplicate path keeps the last
									// value instead of throwing.
									_lngDictionary[path] = value;
								}
							}
						}
					}
				}
			}
			catch (XmlException ex)
			{
				throw new LngException("OpenLng exception", ex);
			}
			catch (IOException ex)
			{
				throw new LngException("OpenLng exception", ex);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new LngException("OpenLng exception", ex);
			}
			catch (NotSupportedException ex)
			{
				throw new LngException("OpenLng exception", ex);
			}
			catch (System.Security.SecurityException ex)
			{
				throw new LngException("OpenLng exception", ex);
			}
		}

		/// <summary>
		///     Opening or create the file in XMLDocument.
		/// </summary>
		/// <exception cref="LngException">Problem with xml.</exception>
		public void OpenOrCreate()
		{
			if (File.Exists(_lngFileName))
				OpenLng();
			else
				CreateLng();
		}

		/// <summary>
		///     Save the LNG to disk.
		/// </summary>
		/// <exception cref="LngException">Problem with xml.</exception>
		public void SaveLng()
		{
			// Does nothing if no document was ever opened or created.
			if (_lngDoc == null)
				return;
			try
			{
				_lngDoc.Save(_lngFileName);
			}
			catch (XmlException ex)
			{
				throw new LngException("SaveLng exception", ex);
			}
			catch (IOException ex)
			{
				throw new LngException("SaveLng exception", ex);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new LngException("SaveLng exception", ex);
			}
			catch (NotSupportedException ex)
			{
				throw new LngException("SaveLng exception", ex);
			}
			catch (System.Security.SecurityException ex)
			{
				throw new LngException("SaveLng exception", ex);
			}
		}

		/// <summary>
		///     Gets specified text message from the dictionary.
		/// </summary>
		/// <param name="section">Section name.</param>
		/// <param name="subSection">Subsection name.</param>
		/// <param name="name">Param name.</param>
		/// <param name="Default">Default value.</param>
		/// <returns>The specified text message or <paramref name="Default"/>.</returns>
		public string GetLngString(string section, string subSection, string name, string Default)
		{
			// Until OpenLng, CreateLng or OpenOrCreate succeeds, every lookup returns Default and
			// nothing is cached.
			if (_lngDoc == null)
				return Default;

			if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(subSection) || string.IsNullOrEmpty(name) || Default == null)
				return Default;

			// Only name is made XML-safe; section and subSection are used as they are, so they
			// must already be valid element names. If they are not, the catch below returns
			// Default, but the key is already in the dictionary, so later calls return Default
			// from there.
			name = PrepareXmlKey(name);

			string key = MakeKey(section, subSection, name);
			try
			{
				string value;
				lock (_lngDictionaryLock)
				{
					if (!_lngDictionary.TryGetValue(key, out value))
					{
						// A missing key is recorded in both the dictionary and the document, so
						// the next call skips the document and a later SaveLng writes the default
						// into the file.
						_lngDictionary.Add(key, Default);
						// Runs inside the lock, so changes to the shared document are serialized
						// with other lookups.
						SetLngString(section, subSection, name, Default);
						return Default;
					}
				}
				return value;
			}
			catch
			{
				return Default;
			}
		}

		/// <summary>
		///     Gets specified text message from the dictionary.
		/// </summary>
		/// <param name="section">Section name.</param>
		/// <param name="subSection">Subsection name.</param>
		/// <param name="name">Param name.</param>
		/// <returns>The specified text message or input string.</returns>
		public string GetLngString(string section, string subSection, string name)
		{
			// The name doubles as the default, so an untranslated entry shows its raw name. Its
			// stored value is also the raw name, before it is prepared.
			return GetLngString(section, subSection, name, name);
		}

		#endregion

		#region Private Methods

		/// <summary>
		///     Set a new value.
		/// </summary>
		/// <param name="section">Section name.</param>
		/// <param name="subSection">Subsection name.</param>
		/// <param name="name">Param name.</param>
		/// <param name="value">Param value.</param>
		private void SetLngString(string section, string subSection, string name, string value)
		{
			if (_lngDoc == null || _lngDoc.DocumentElement == null)
				return;

			XmlNode section_node = _lngDoc.DocumentElement.SelectSingleNode(section) ??
			                       _lngDoc.DocumentElement.AppendChild(_lngDoc.CreateElement(section));

			XmlNode subSection_node = section_node.SelectSingleNode(subSection) ??
			                          section_node.AppendChild(_lngDoc.CreateElement(subSection));

			XmlNode valueNode = subSection_node.SelectSingleNode(name) ??
			                    subSection_node.AppendChild(_lngDoc.CreateElement(name));

			valueNode.InnerText = value;
		}

		/// <summary>
		///     Prepare string for use as a xml key.
		/// </summary>
		/// <remarks>
		///     The chars allowed in keys minus any multi lingual chars:
		/// <code>
		///     0123456789
		///     abcdefghijklmnopqrstuvwxyz
		///     ABCDEFGHIJKLMNOPQRSTUVWXYZ
		///     -._
		///     : - 'not allowed for use with xml readers'
		/// </code>
		/// </remarks>
		/// <param name="name">Stahing for prepare.</param>
		/// <returns>Prepared string.</returns>
		private static string PrepareXmlKey(string name)
		{
			// Empty names never reach here because GetLngString rejects them. For example, "1st"
			// becomes "_1st".
			if (!Char.IsLetter(name[0]) && name[0] != '_') //( XML specification requirement )
				name = "_" + name;
			char[] chr = name.ToCharArray();
			for (int i = 0; i < chr.Length; i++)
			{
				char c = chr[i];
				// Every other character, including spaces and ':', becomes '_'. Distinct names can
				// therefore collide: "a b" and "a:b" both map to "a_b".
				if (c != '-' && c != '.' && c != '_' && !char.IsLetterOrDigit(chr[i]))
					chr[i] = '_';
			}
			return new string(chr);
		}

		/// <summary>
		///     Create the key for the dictionary.
		/// </summary>
		/// <param name="section">Section name.</param>
		/// <param name="subSection">Subsection name.</param>
		/// <param name="name">Param name.</param>
		/// <returns>Prepared dictionary key.</returns>
		private static string MakeKey(string section, string subSection, string name)
		{
			// Loaded parts come from element names, which cannot contain '/', so the separator
			// cannot make two paths equal.
			return section + "/" + subSection + "/" + name;
		}

		#endregion
	}
}
