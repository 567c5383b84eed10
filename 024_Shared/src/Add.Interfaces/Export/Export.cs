/*
 * Holds the shared export types. ExportException formats its message with the invariant culture.
 * ExportTask holds one export job's settings and enforces a six-byte profile logical name.
 * RemotingFileStreamReader reads a file in 8 KB chunks until it returns null. FFormatBase is the
 * MarshalByRefObject base for file-format descriptions such as DanePomiarowe: its setters reject
 * path-unsafe characters, and its Specified flags decide which XML attributes are written.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace Add.Export
{
	/// <summary>
	/// Exception thrown during export data to file
	/// </summary>
	[Serializable]
	public class ExportException: Exception
	{
		public ExportException()
		{
		}

		public ExportException(string message)
			: base(message)
		{
		}

		public ExportException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// A call passing one Exception after the format string binds to the (message,
		/// innerException) overload instead, so the string is not formatted.
		/// </summary>
		public ExportException(string format, params object[] args)
			: base(string.Format(CultureInfo.InvariantCulture, format, args))
		{
		}

		/// <summary>
		/// The inner exception comes first here so the format arguments can follow as params.
		/// </summary>
		public ExportException(Exception innerException, string format, params object[] args)
			: base(string.Format(CultureInfo.InvariantCulture, format, args), innerException)
		{
		}

		/// <summary>
		/// Special constructor for deserializing.
		/// </summary>
		/// <param name="info">A object of SerializationInfo</param>
		/// <param name="context">A object of StreamingContext</param>
		public ExportException(SerializationInfo info, StreamingContext context)
			: base(info, context)

		{
		}
	}

	[Serializable]
	public struct ExportTask
	{
		/// <summary>
		/// Stays null until ProfileLogicalName is assigned. Because ExportTask is a struct, copies
		/// share the same array reference.
		/// </summary>
		private byte[] _profileLogicalName;

		public string      		 Name;

		public int               SysId;

		public int               GroupId;

		public int               SchedId;

		public int?              ClientId;

		public string      		 FileFormat;

		public string      		 FileMask;

		public string      		 ExportPath;

		public bool              DateSeparately;

		public bool              DeviceSeparately;

		public int               CalcPeriod;

		public bool              OnlyLastData;

		public DateTime          CreateTime;

		public DateTime?         LastActivateTime;

		public bool              Enabled;

		public int?              TemplateId;

		public ExportTaskView    View;

		public ExportType        Type;

		public byte?             EndOfBillingPeriodDay;

		public byte?             EndOfBillingPeriodHour;

		public byte?             EndOfBillingPeriodMinute;

		public byte?             EndOfBillingPeriodSecond;

		public ushort            ProfileClassId;

		public byte              AdditionallyProfileEntries;

		public long              MaxProcessedIdent;

		/// <summary>
		/// The getter returns a new six-byte array on each call while the field is unset, so
		/// writing into that array changes nothing. The setter accepts null or exactly six bytes.
		/// For example, a five-byte array throws InvalidOperationException.
		/// </summary>
		public byte[] ProfileLogicalName
		{
			get
			{
				return this._profileLogicalName ?? new byte[6];
			}

			set
			{
				if ((value != null) && (6 != value.Length)) {
					throw new InvalidOperationException("Invalid ProfileLogicalName");
				}

				this._profileLogicalName = value;
			}
		}

		public ExportTaskParam[] Parameters;
	}

	[Serializable]
	public class RemotingFileStreamReader: IDisposable
	{
		/// <summary>
		/// This size serves both as the FileStream buffer size and as the length of each block that
		/// ReadBlock returns.
		/// </summary>
		private const int BLOCK_SIZE = 8192;

		private readonly FileStream _fs;

		private readonly string _path;

		public RemotingFileStreamReader(string path, FileOptions options)
		{
			_path = path;
			// The file is opened here, so a missing or locked file fails in the constructor.
			// FileShare.Read lets other readers in but keeps writers out until Dispose.
			_fs = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read, BLOCK_SIZE, options);
		}

		/// <summary>
		/// Returns null at end of file. A full read returns the buffer unchanged, and a short read
		/// is copied into a trimmed array. A 20000-byte file typically yields 8192, 8192 and 3616
		/// bytes, then null. A short block does not itself mean the end, so loop until null.
		/// </summary>
		public byte[] ReadBlock()
		{
			byte[] block = new byte[BLOCK_SIZE];
			int count = _fs.Read(block, 0, block.Length);

			if (count <= 0) {
				return null;
			}

			if (block.Length == count) {
				return block;
			}

			byte[] tmp = new byte[count];

			Array.Copy(block, tmp, count);

			return tmp;
		}

		/// <summary>
		/// Returns only the file name, with no directory.
		/// </summary>
		public string FileName
		{
			get
			{
				return Path.GetFileName(_path);
			}
		}

		/// <summary>
		/// Closes the stream. Any later ReadBlock call then fails.
		/// </summary>
		public void Dispose()
		{
			_fs.Close();
		}
	}

	/// <summary>
	/// Base export to file format class
	/// </summary>
	[Serializable]
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	public abstract class FFormatBase: MarshalByRefObject
	{
		private string _name;

	    private string _description;

	    private string _defFileExt;

	    private int _maxRowCount;

	    /// <summary>
	    /// The three Specified flags start true, so DefFileExt, Description and MaxRowCount are
	    /// written by default even when they are unset.
	    /// </summary>
	    private bool _descriptionSpecified = true;

	    private bool _maxRowCountSpecified = true;

	    private bool _defFileExtSpecified = true;

		[XmlIgnore]
		public bool DescriptionSpecified
		{
			get
			{
				return _descriptionSpecified;
			}

			set
			{
				_descriptionSpecified = value;
			}
		}

		[XmlIgnore]
		public bool MaxRowCountSpecified
		{
			get
			{
				return _maxRowCountSpecified;
			}

		    set
			{
			    _maxRowCountSpecified = value;
			}
		}

	    [XmlIgnore]
		public bool DefFileExtSpecified
		{
			get
			{
				return _defFileExtSpecified;
			}

		    set
			{
			    _defFileExtSpecified = value;
			}
		}

	    /// <summary>
		/// Formatt name
		/// </summary>
		[XmlIgnore]
		public string Name
		{
			get
			{
				return _name;
			}

			set
			{
				// IndexOfAny returns -1 when none of the listed characters occurs, so only such
				// names are stored. A name like "a/b" throws, and a null value throws
				// NullReferenceException.
				if (0 > value.IndexOfAny(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' })) {
					_name = value;
				} else {
					throw new Exception("A name cannot contain any of the following characters: \\ / :  * ? \" < > | ");
				}
			}
		}

		/// <summary>
		/// Default file extention
		/// </summary>
		[XmlAttribute]
		public string DefFileExt
		{
			get
			{
				return _defFileExt;
			}

			set
			{
				// Uses the same check as Name. For example, "csv" is accepted and "*.csv" throws.
				if (0 > value.IndexOfAny(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' })) {
					_defFileExt = value;
				} else {
					throw new Exception("A extention cannot contain any of the following characters: \\ / :  * ? \" < > | ");
				}
			}
		}

		/// <summary>
		/// Description of the static format file
		/// </summary>
		[XmlAttribute]
		public string Description
		{
			get
			{
				return _description;
			}

			set
			{
				_description = value;
			}
		}

		/// <summary>
		/// Max. row count
		/// </summary>
		[XmlAttribute]
		public int MaxRowCount
		{
			get
			{
				return _maxRowCount;
			}

		    set
			{
			    _maxRowCount = value;
			}
		}

	    public override string ToString()
		{
			return _name;
		}

		/// <summary>
		/// Makes a shallow copy. Reference fields in subclasses, such as DanePomiarowe's DeviceData
		/// array, end up shared between the original and the clone.
		/// </summary>
		public FFormatBase Clone()
		{
			return (FFormatBase)MemberwiseClone();
		}
	}
}
