namespace SelraNix {
	using System;
	using System.Globalization;
	using System.Xml.Serialization;


	/// <summary>
	/// The LogicalName contains a six byte identifier of a COSEM object.
	/// </summary>
	/// <remarks>
	/// LogicalNames are abbreviated using dotted decimal notation,
	/// (a.b.c.d.e.f), after the COSEM standard.
	/// 
	/// LogicalNames are stored internally in an 48 bit memory location. The value
	/// of this integer can be retrieved using the PackedInstanceId property.
	/// </remarks>
	public struct LogicalName: IEquatable<LogicalName>, IComparable, IComparable<LogicalName> {

		/// <summary>
		/// Length of logical name data type in bytes
		/// </summary>
		public const int LENGTH = 6;

		/// <summary>
		/// Only the low 48 bits are used, with byte 0 in the least significant byte. For example,
		/// 1.0.1.8.0.255 packs to 0xFF0008010001.
		/// </summary>
		private ulong _packedInstanceId;

		/// <summary>
		/// Gets/sets the instance id of the logical name as a six byte array.
		/// The first byte is stored in the least significant byte of the packed value.
		/// </summary>
		public byte[] InstanceId {
			get {
				// A new array is built on every read, so changing the returned bytes does not
				// change this value.
				return new byte[] {
					(byte) (_packedInstanceId       & 0xff),
					(byte) ((_packedInstanceId >> 8) & 0xff),
					(byte) ((_packedInstanceId >> 16) & 0xff),
					(byte) ((_packedInstanceId >> 24) & 0xff),
					(byte) ((_packedInstanceId >> 32) & 0xff),
					(byte) ((_packedInstanceId >> 40) & 0xff),
				};
			}
			set {
				if (value.Length != LENGTH) {
					throw new CosemException("Invalid InstanceId value");
				}
				// The packed value is cleared first so that bits from a previous value cannot
				// survive the ORs below.
				_packedInstanceId = 0;
				_packedInstanceId |= ((ulong) value[0]) << 0;
				_packedInstanceId |= ((ulong) value[1]) << 8;
				_packedInstanceId |= ((ulong) value[2]) << 16;
				_packedInstanceId |= ((ulong) value[3]) << 24;
				_packedInstanceId |= ((ulong) value[4]) << 32;
				_packedInstanceId |= ((ulong) value[5]) << 40;
			}
		}

		/// <summary>
		/// Initializes a new LogicalName.
		/// </summary>
		/// <param name="instanceId">Byte array of expected length 6 (see layout of InstanceId property)</param>
		/// <exception cref="SelraNix.CosemException">Thrown if byte array length is not equals to 6</exception>
		public LogicalName(byte[] instanceId):this() {
			// Chaining to this() first zeroes the private field, which lets the setter be called
			// from a struct constructor.
			InstanceId = instanceId;
		}

		/// <summary>
		/// Initializes a new LogicalName.
		/// </summary>
		/// <param name="packedInstanceId">Integer representation of logical name. Maximal valid value is 0xFFFFFFFFFFFF.</param>
		/// <exception cref="System.ArgumentException">Thrown if the value is out of range</exception>
		public LogicalName(ulong packedInstanceId) {
			// Values above 48 bits are rejected, so every packed value converts back to exactly 6
			// bytes.
			if (unchecked(packedInstanceId > (ulong) 0xFFFFFFFFFFFF)) {
				throw new ArgumentException("Invalid packedInstanceId");
			}
			_packedInstanceId = packedInstanceId;
		}

		/// <summary>
		/// Returns the logical name as a packed 64-bit integer.
		/// </summary>
		public ulong PackedInstanceId {
			get { return _packedInstanceId; }
		}

		/// <overloads>
		/// Returns the logical name in the dot-format.
		/// </overloads>
		/// <summary>
		/// Returns the logical name in the dot-format.
		/// </summary>
		/// <seealso cref="Parse"/>
		public override string ToString() {
			return ToString(0);
		}

		/// <overloads>
		/// Returns the logical name in the dot-format.
		/// </overloads>
		/// <summary>
		/// Returns the logical name in the dot-format.
		/// </summary>
		/// <seealso cref="Parse"/>
		public string ToString(int level) {
			string indent = new String('\t', level);
			// Zero prints as "-", and Parse maps "-" back to zero.
			if (_packedInstanceId == 0) {
				return indent + "-";
			}

			byte[] instanceId = InstanceId;
			// Output looks like "1-0:1.8.0*255". Every separator used here is one that Parse
			// splits on, so the output parses back.
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}-{2}:{3}.{4}.{5}*{6}", indent, instanceId[0], instanceId[1], instanceId[2], instanceId[3], instanceId[4], instanceId[5]);
		}

		#region IEquatable & Co
		public bool Equals(LogicalName other) {
			return _packedInstanceId.Equals(other._packedInstanceId);
		}
		public override int GetHashCode() {
			return _packedInstanceId.GetHashCode();
		}
		public override bool Equals(object obj) {
			if (!(obj is LogicalName)) {
				return false;
			}
			return Equals((LogicalName) obj);
		}
		public static bool operator==(LogicalName a, LogicalName b) {
			return a.Equals(b);
		}
		public static bool operator!=(LogicalName a, LogicalName b) {
			return !a.Equals(b);
		}
		public int CompareTo(object obj) {
			return CompareTo((LogicalName) obj);
		}
		public int CompareTo(LogicalName other) {
			// The ordering is by packed value, so the last byte is the most significant. For
			// example, 0.0.0.0.0.1 sorts after 255.0.0.0.0.0.
			return _packedInstanceId.CompareTo(other._packedInstanceId);
		}
		public static bool operator<(LogicalName a, LogicalName b) {
			return a.CompareTo(b) < 0;
		}
		public static bool operator>(LogicalName a, LogicalName b) {
			return a.CompareTo(b) > 0;
		}
		public static bool operator<=(LogicalName a, LogicalName b) {
			return a.CompareTo(b) <= 0;
		}
		public static bool operator>=(LogicalName a, LogicalName b) {
			return a.CompareTo(b) >= 0;
		}
		#endregion
		/// <summary>
		/// Returns a new LogicalName, constructed from a dot-separated format,
		/// i.e. "A.B.C.D.E.F".
		/// </summary>
		/// <param name="value">The string to parse</param>
		/// <returns>The parsed value</returns>
		public static LogicalName Parse(string value) {
			if (value == "-") {
				return new LogicalName(0);
			}

			char [] delimiters = new char [] {' ', ',', ';', '.', '-', ':', '*'};
			// Empty entries are dropped, so repeated separators act as one. Because of the count
			// of 6, any extra separators stay inside parts[5], and byte.Parse then throws. Fewer
			// than six parts throws FormatException, and a part above 255 makes byte.Parse throw.
			string[] parts = value.Split(delimiters, 6, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != 6) {
				throw new FormatException();
			}
			return new LogicalName(new byte[] {
				byte.Parse(parts[0]),
				byte.Parse(parts[1]),
				byte.Parse(parts[2]),
				byte.Parse(parts[3]),
				byte.Parse(parts[4]),
				byte.Parse(parts[5])
			});
		}
	}
}
