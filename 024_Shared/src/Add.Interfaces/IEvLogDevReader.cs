using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelraNix;
using Add.DevTypeRef;
using Add.Interfaces;
using Add.Utilities;

namespace Add.IEvLogDevReaderNS
{
	/// <summary>
	/// Jako parametr metod tej klasy należy przekazać odczytane z bazy danych obiekty Cosem_ProfileInfo tego samego typu licznika
	/// </summary>
	[Serializable]
	public struct EventLogSessionByTimeInterval : IEventLogSession
	{
		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="device">Licznik</param>
		/// <param name="profileInfo">Cosem_ProfileInfo odczytana z bazy danych</param>
		/// <param name="dateFrom"> Zakres rejestrów do odczytu: od </param>
		/// <param name="setDaylightSavingFrom"> Czy zmienić rejestry odczytane z podanego czasu, a zapisane w trybie czasu letniego na czas zimowy? </param>
		/// <param name="dateTo"> Zakres rejestrów do odczytu: do </param>
		/// <param name="setDaylightSavingTo"> Czy zmienić rejestry odczytane do podanego czasu, a zapisane w trybie czasu letniego na czas zimowy? </param>
		public EventLogSessionByTimeInterval(DeviceData device, Cosem_ProfileInfo profileInfo, DateTime dateFrom, bool setDaylightSavingFrom, DateTime dateTo, bool setDaylightSavingTo)
			: this()
		{
			// Both arguments are checked before anything is stored.
			// default(EventLogSessionByTimeInterval) skips this constructor and leaves Device and
			// ProfileInfo null.
			if (device == null) {
				throw new ArgumentNullException(nameof(device));
			}

			if (profileInfo == null) {
				throw new System.ArgumentNullException(nameof(profileInfo));
			}

			this.Device = device;
			this.ProfileInfo = profileInfo;
			// Built once from class_id and ln. It does not follow later changes to ProfileInfo,
			// and here the setter is public.
			this.ProfileObjectDefinition = new ObjectDefinition(profileInfo.class_id, profileInfo.ln);
			this.DateFrom = dateFrom;
			this.SetDaylightSavingFrom = setDaylightSavingFrom;
			this.DateTo = dateTo;
			this.SetDaylightSavingTo = setDaylightSavingTo;
		}

		/// <summary>
		/// Licznik
		/// </summary>
		public DeviceData Device {
			get;
			private set;
		}

		/// <summary>
		/// Cosem_ProfileInfo
		/// </summary>
		public Cosem_ProfileInfo ProfileInfo {
			get;
			private set;
		}

		public ObjectDefinition ProfileObjectDefinition {
			get;
			set;
		}

		/// <summary>
		/// Zakres rejestrów do odczytu: od
		/// </summary>
		public DateTime DateFrom {
			get;
			private set;
		}

		/// <summary>
		/// czy zmienić rejestry odczytane z podanego czasu, a zapisane w trybie czasu letniego na czas zimowy?
		/// </summary>
		public bool SetDaylightSavingFrom {
			get;
			private set;
		}

		/// <summary>
		/// Zakres rejestrów do odczytu: do
		/// </summary>
		public DateTime DateTo {
			get;
			private set;
		}

		/// <summary>
		/// czy zmienić rejestry odczytane do podanego czasu, a zapisane w trybie czasu letniego na czas zimowy?
		/// </summary>
		public bool SetDaylightSavingTo {
			get;
			private set;
		}
	}

	/// <summary>
	/// Jako parametr metod tej klasy należy przekazać odczytane z bazy danych obiekty Cosem_ProfileInfo tego samego typu licznika
	/// </summary>
	[Serializable]
	public struct EventLogSessionByIndex : IEventLogSession
	{
		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="device">Licznik</param>
		/// <param name="profileInfo">Cosem_ProfileInfo odczytana z bazy danych</param>
		/// <param name="fromEntry">Początkowy rejestr do odczytu (indeksowany od 0)</param>
		/// <param name="entriesCount">Liczba rejestrów do odczytu (0 - wszystkie)</param>
		public EventLogSessionByIndex(DeviceData device, Cosem_ProfileInfo profileInfo, uint fromEntry, uint entriesCount)
			: this()
		{
			// default(EventLogSessionByIndex) bypasses these checks and leaves Device and
			// ProfileInfo null.
			if (device == null) {
				throw new ArgumentNullException(nameof(device));
			}

			if (profileInfo == null) {
				throw new System.ArgumentNullException(nameof(profileInfo));
			}

			this.Device = device;
			this.ProfileInfo = profileInfo;
			// Derived from the profile at construction only; it cannot be reassigned afterwards.
			this.ProfileObjectDefinition = new ObjectDefinition(profileInfo.class_id, profileInfo.ln);
			this.FromEntry = fromEntry;
			this.EntriesCount = entriesCount;
		}

		/// <summary>
		/// Licznik
		/// </summary>
		public DeviceData Device {
			get;
			private set;
		}

		/// <summary>
		/// Cosem_ProfileInfo
		/// </summary>
		public Cosem_ProfileInfo ProfileInfo {
			get;
			private set;
		}

		public ObjectDefinition ProfileObjectDefinition {
			get;
			private set;
		}

		/// <summary>
		/// Początkowy rejestr do odczytu
		/// </summary>
		public uint FromEntry {
			get;
			private set;
		}

		/// <summary>
		/// Liczba rejestrów do odczytu (0 - wszystkie)
		/// </summary>
		public uint EntriesCount {
			get;
			private set;
		}
	}

	/// <summary>
	/// Value and unit in one
	/// </summary>
	[Serializable]
	public struct ValueAndUnitNamePair : IXmlSerializable
	{
		/// <summary>
		/// Value
		/// </summary>
		public double Value;

		/// <summary>
		/// Unit name
		/// </summary>
		public string UnitName;

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reading must mirror WriteXml: step inside the wrapper, read Value then UnitName in that
		/// order, then consume the wrapper's end tag. Reordering either side breaks round-tripping.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			reader.Read();
			Value = reader.ReadElementContentAsDouble();
			UnitName = reader.ReadElementContentAsString();
			reader.ReadEndElement();
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			// Written with InvariantCulture so that ReadElementContentAsDouble, which expects
			// xs:double text, can parse it back.
			writer.WriteElementString("Value", Value.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("UnitName", UnitName);
		}
	}

	/// <summary>
	/// ValueContainer. Contains CosemData value and optional measurement units. Can be serialized to string or xml.
	/// </summary>
	[Serializable]
	public struct ValueContainer : IXmlSerializable
	{
		public object Value;
		public string Unit;
		public Data Data;

		public override string ToString()
		{
			// Value is formatted with the current culture, e.g. "12.5 kWh".
			if (!(String.IsNullOrEmpty(Unit))) {
				return String.Format("{0} {1}", Value, Unit);
			} else {
				return Value?.ToString() ?? String.Empty;
			}
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			// A fresh reader is not yet on a node. Otherwise the reader already sits on the
			// wrapper element, which XNode.ReadFrom needs and consumes whole.
			if (reader.ReadState == ReadState.Initial) {
				reader.Read();
			}

			XElement element = (XElement)XNode.ReadFrom(reader);
			foreach (XElement subElement in element.Elements()) {
				// XName.ToString includes any namespace, so namespaced children fail to match and
				// throw. Children that are missing leave their fields at default.
				switch (subElement.Name.ToString()) {
					case "Value":
						// Value always comes back as a string, whatever type was written.
						this.Value = subElement.Value;
						break;
					case "Unit":
						this.Unit = subElement.Value;
						break;
					case "Data":
						this.Data = Data.Decode(ReadableByteConverter.StringToByteArray(subElement.Value));
						break;
					default:
						throw new System.Xml.XmlException(string.Format("Unknown subElement: {0}.", subElement.Name));
				}
			}
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			// A null Value is written as an empty element and reads back as "" rather than null.
			// Unit is omitted when empty and so reads back null.
			writer.WriteElementString("Value", Value?.ToString() ?? String.Empty);
			if (!(String.IsNullOrEmpty(Unit))) {
				writer.WriteElementString("Unit", Unit);
			}

			if (Data != null) {
				// Data is stored as hex text of its encoded bytes and decoded again on read.
				writer.WriteElementString("Data", ReadableByteConverter.ByteArrayToHexString(this.Data.Encode()));
			}
		}
	}

	public static class CaptureObjectPropertyName
	{
		public static String ClassId = "ClassId";
		public static String InstanceId = "InstanceId";
		public static String AttributeId = "AttributeId";
	}
}
