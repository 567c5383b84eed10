/*
 * Defines the XmlSerializer object model for one XML document type in the "xsdDanePomiarowe"
 * namespace. The root class also inherits FFormatBase's name, extension, description and row-limit
 * attributes. The root holds a list of devices. Each device groups channels of timestamped
 * readings (profiles, states, maximum powers) and a list of events. Optional attributes follow the
 * serializer's "<Member>Specified" pattern: the serializer writes an attribute only while its flag
 * is true, and sets the flag when it reads the attribute. The defaults differ from class to class,
 * so check each flag before relying on an attribute being written.
 */
using System;
using System.Xml.Serialization;
using Add.Export;
using System.Collections.Generic;

namespace Add.Briteno
{
#pragma warning disable 1591

	/// <summary>
	/// Root element of the document. Its own attributes sit beside those inherited from FFormatBase
	/// (DefFileExt, Description, MaxRowCount), and each is governed by its own Specified flag.
	/// </summary>
	[Serializable]
	[XmlRoot(Namespace = "xsdDanePomiarowe", IsNullable = false)]
	[XmlType(AnonymousType = true, Namespace = "xsdDanePomiarowe")]
	public class DanePomiarowe: FFormatBase
	{
		private DeviceData[] _deviceDataField;

		private Mult _mult;

		/// <summary>
		/// Starts true, so the Mult attribute is written even if Mult was never assigned, carrying
		/// that type's default value, until MultSpecified is set false.
		/// </summary>
		private bool _multSpecified = true;

		/// <summary>
		/// No wrapper element is used: each array item becomes a DeviceData element directly under
		/// the root. A null array writes no device elements.
		/// </summary>
		[XmlElement("DeviceData")]
		public DeviceData[] DeviceData
		{
			get
			{
				return this._deviceDataField;
			}
			set
			{
				this._deviceDataField = value;
			}
		}

		[XmlAttribute]
		public Mult Mult
		{
			get
			{
				return this._mult;
			}
			set
			{
				this._mult = value;
			}
		}

		[XmlIgnore]
		public bool MultSpecified
		{
			get
			{
				return this._multSpecified;
			}

			set
			{
				this._multSpecified = value;
			}
		}
	}

	/// <summary>
	/// Unlike the other classes, this one has no [Serializable] attribute, so only the XML
	/// serializer can handle it.
	/// </summary>
	[XmlType(Namespace = "xsdDanePomiarowe")]
	public class DeviceData
	{
		/// <summary>
		/// Serialized as a "Profiles" wrapper element with one "Channel" child per item. The States
		/// and MaxPowers arrays below use the same "Channel" item name inside their own wrappers.
		/// </summary>
		[XmlArrayItem("Channel", IsNullable = false)]
		public ProfileChannel[] Profiles { get; set; }

		[XmlArrayItem("Channel", IsNullable = false)]
		public StateChannel[] States { get; set; }

		[XmlArrayItem("Channel", IsNullable = false)]
		public PowerChannel[] MaxPowers { get; set; }

		/// <summary>
		/// With no item name given, each entry is written under the type's own element name,
		/// "Event", inside an "Events" wrapper.
		/// </summary>
		[XmlArrayItem(IsNullable = false)]
		public Event[] Events { get; set; }

		[XmlAttribute]
		public string Number { get; set; }

		[XmlAttribute]
		public string Type { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "xsdDanePomiarowe")]
	public class ProfileChannel
	{
		private string _numberField;

		/// <summary>
		/// Created up front, so a freshly built channel can be filled with Add, and the
		/// deserializer has a list to add Profile elements into.
		/// </summary>
		private List<Profile> _profileField = new List<Profile>();

		private ProfileDT _dtField;

		/// <summary>
		/// Starts true, so dt is written by default. Profile, Value and Event start with their
		/// Specified flags false instead.
		/// </summary>
		private bool _dtFieldSpecified = true;

		/// <summary>
		/// Has no wrapper: each Profile item appears directly inside the Channel element.
		/// </summary>
		[XmlElement("Profile")]
		public List<Profile> Profiles
		{
			get
			{
				return this._profileField;
			}
			set
			{
				this._profileField = value;
			}
		}

		/// <summary>
		/// Kept as a string but declared with the schema type positiveInteger. The same declaration
		/// is used for the channel numbers in PowerChannel and StateChannel.
		/// </summary>
		[XmlAttribute(DataType = "positiveInteger")]
		public string Number
		{
			get
			{
				return this._numberField;
			}
			set
			{
				this._numberField = value;
			}
		}

		[XmlAttribute]
		public ProfileDT dt
		{
			get
			{
				return this._dtField;
			}
			set
			{
				this._dtField = value;
			}
		}

		[XmlIgnore]
		public bool dtSpecified
		{
			get
			{
				return this._dtFieldSpecified;
			}

			set
			{
				this._dtFieldSpecified = value;
			}
		}
	}

	[Serializable]
	[XmlType(Namespace = "xsdDanePomiarowe")]
	public class Profile
	{
		private Value _valueField;

		private string _statusField;

		private string _timeField;

		private Season _seasonField;

		/// <summary>
		/// Starts false, so Season is omitted on write unless the caller sets SeasonSpecified. When
		/// reading, the serializer sets it only if the attribute was present.
		/// </summary>
		private bool _seasonFieldSpecified;

		/// <summary>
		/// Value and Status are child elements of Profile, while Time and Season are attributes.
		/// </summary>
		public Value Value
		{
			get
			{
				return this._valueField;
			}
			set
			{
				this._valueField = value;
			}
		}

		public string Status
		{
			get
			{
				return this._statusField;
			}
			set
			{
				this._statusField = value;
			}
		}

		[XmlAttribute]
		public string Time
		{
			get
			{
				return this._timeField;
			}
			set
			{
				this._timeField = value;
			}
		}

		[XmlAttribute]
		public Season Season
		{
			get
			{
				return this._seasonField;
			}
			set
			{
				this._seasonField = value;
			}
		}

		[XmlIgnore]
		public bool SeasonSpecified
		{
			get
			{
				return this._seasonFieldSpecified;
			}

			set
			{
				this._seasonFieldSpecified = value;
			}
		}
	}

	[Serializable]
	[XmlType(Namespace = "xsdDanePomiarowe")]
	public class Value
	{
		private Mult _multField;

		/// <summary>
		/// Mult and Type here are optional attributes of a single reading. Both are off until their
		/// flags are set, unlike the root's Mult, which is on by default.
		/// </summary>
		private bool _multFieldSpecified;

		private ValueType _typeField;

		private bool _typeFieldSpecified;

		private decimal _value1Field;

		[XmlAttribute]
		public Mult Mult
		{
			get
			{
				return this._multField;
			}

			set
			{
				this._multField = value;
			}
		}

		[XmlIgnore]
		public bool MultSpecified
		{
			get
			{
				return this._multFieldSpecified;
			}

			set
			{
				this._multFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public ValueType Type
		{
			get
			{
				return this._typeField;
			}

			set
			{
				this._typeField = value;
			}
		}

		[XmlIgnore]
		public bool TypeSpecified
		{
			get
			{
				return this._typeFieldSpecified;
			}

			set
			{
				this._typeFieldSpecified = value;
			}
		}

		/// <summary>
		/// The decimal becomes the element's text content, with Mult and Type as attributes on the
		/// same element. For example, Value1 = 12.5 with only TypeSpecified set gives a Value
		/// element with a Type attribute and the text 12.5.
		/// </summary>
		[XmlText]
		public decimal Value1
		{
			get
			{
				return this._value1Field;
			}

			set
			{
				this._value1Field = value;
			}
		}
	}

	/// <summary>
	/// Code and Info are child elements. Time, Season and Type are attributes, and Season and Type
	/// are written only when their Specified flags are true.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = "xsdDanePomiarowe")]
	public class Event
	{
		private string _codeField;

		private string _infoField;

		private string _timeField;

		private Season _seasonField;

		private bool _seasonFieldSpecified;

		private EventType _typeField;

		private bool _typeFieldSpecified;

		public string Code
		{
			get
			{
				return this._codeField;
			}

			set
			{
				this._codeField = value;
			}
		}

		public string Info
		{
			get
			{
				return this._infoField;
			}

			set
			{
				this._infoField = value;
			}
		}

		[XmlAttribute]
		public string Time
		{
			get
			{
				return this._timeField;
			}

			set
			{
				this._timeField = value;
			}
		}

		[XmlAttribute]
		public Season Season
		{
			get
			{
				return this._seasonField;
			}

			set
			{
				this._seasonField = value;
			}
		}

		[XmlIgnore]
		public bool SeasonSpecified
		{
			get
			{
				return this._seasonFieldSpecified;
			}

			set
			{
				this._seasonFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public EventType Type
		{
			get
			{
				return this._typeField;
			}

			set
			{
				this._typeField = value;
			}
		}

		[XmlIgnore]
		public bool TypeSpecified
		{
			get
			{
				return this._typeFieldSpecified;
			}

			set
			{
				this._typeFieldSpecified = value;
			}
		}
	}

	/// <summary>
	/// One maximum-power reading. The value is element content, and the optional Season attribute
	/// is controlled by SeasonSpecified.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = "xsdDanePomiarowe")]
	public class Power
	{
		private decimal _valueField;

		private string _timeField;

		private Season _seasonField;

		private bool _seasonFieldSpecified;

		public decimal Value
		{
			get
			{
				return this._valueField;
			}

			set
			{
				this._valueField = value;
			}
		}

		[XmlAttribute]
		public string Time
		{
			get
			{
				return this._timeField;
			}

			set
			{
				this._timeField = value;
			}
		}

		[XmlAttribute]
		public Season Season
		{
			get
			{
				return this._seasonField;
			}

			set
			{
				this._seasonField = value;
			}
		}

		[XmlIgnore]
		public bool SeasonSpecified
		{
			get
			{
				return this._seasonFieldSpecified;
			}

			set
			{
				this._seasonFieldSpecified = value;
			}
		}
	}

	[Serializable]
	[XmlType(Namespace = "xsdDanePomiarowe")]
	public class PowerChannel
	{
		private string _numberField;

		/// <summary>
		/// Pre-created like ProfileChannel's list, and written as repeated Power elements with no
		/// wrapper.
		/// </summary>
		private List<Power> _powerField = new List<Power>();

		private Tariff _tariffField;

		/// <summary>
		/// Starts false, so Tariff is left out of the output unless TariffSpecified is set.
		/// StateChannel behaves the same way.
		/// </summary>
		private bool _tariffFieldSpecified;

		[XmlElement("Power")]
		public List<Power> Powers
		{
			get
			{
				return this._powerField;
			}

			set
			{
				this._powerField = value;
			}
		}

		[XmlAttribute(DataType = "positiveInteger")]
		public string Number
		{
			get
			{
				return this._numberField;
			}

			set
			{
				this._numberField = value;
			}
		}

		[XmlAttribute]
		public Tariff Tariff
		{
			get
			{
				return this._tariffField;
			}

			set
			{
				this._tariffField = value;
			}
		}

		[XmlIgnore]
		public bool TariffSpecified
		{
			get
			{
				return this._tariffFieldSpecified;
			}

			set
			{
				this._tariffFieldSpecified = value;
			}
		}
	}

	/// <summary>
	/// Has the same shape as Power: a decimal element, a Time attribute and an optional Season
	/// attribute.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = "xsdDanePomiarowe")]
	public class State
	{
		private decimal _valueField;

		private string _timeField;

		private Season _seasonField;

		private bool _seasonFieldSpecified;

		public decimal Value
		{
			get
			{
				return this._valueField;
			}

			set
			{
				this._valueField = value;
			}
		}

		[XmlAttribute]
		public string Time
		{
			get
			{
				return this._timeField;
			}

			set
			{
				this._timeField = value;
			}
		}

		[XmlAttribute]
		public Season Season
		{
			get
			{
				return this._seasonField;
			}

			set
			{
				this._seasonField = value;
			}
		}

		[XmlIgnore]
		public bool SeasonSpecified
		{
			get
			{
				return this._seasonFieldSpecified;
			}

			set
			{
				this._seasonFieldSpecified = value;
			}
		}
	}
	/// <summary>
	/// Mirrors PowerChannel but holds State items. Its list is pre-created and written as repeated
	/// State elements.
	/// </summary>
	[Serializable]
	[XmlType(Namespace="xsdDanePomiarowe")]
	public class StateChannel
	{
		private string _numberField;

		private List<State> _stateField = new List<State>();

		private Tariff _tariffField;

		private bool _tariffFieldSpecified;

		[XmlElement("State")]
		public List<State> States
		{
			get
			{
				return this._stateField;
			}
			set
			{
				this._stateField = value;
			}
		}

		[XmlAttribute(DataType="positiveInteger")]
		public string Number
		{
			get
			{
				return this._numberField;
			}
			set
			{
				this._numberField = value;
			}
		}

		[XmlAttribute]
		public Tariff Tariff
		{
			get
			{
				return this._tariffField;
			}
			set
			{
				this._tariffField = value;
			}
		}

		[XmlIgnore]
		public bool TariffSpecified
		{
			get
			{
				return this._tariffFieldSpecified;
			}

			set
			{
				this._tariffFieldSpecified = value;
			}
		}
	}

#pragma warning restore 1591
}
