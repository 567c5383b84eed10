using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;

namespace Add.Interfaces.Windows
{
	/// <summary>
	/// The class used for saving application events into the log file.
	/// </summary>
	public class Log
	{
		/// <summary>
		/// Success status from Logger.dll; any other value from LogOpen makes the constructor
		/// throw.
		/// </summary>
		const UInt32 LOG_OK = 0;

		/// <summary>
		/// Static, so one lock serializes LogWrite calls from every Log instance in the process.
		/// </summary>
		private static Object LockObj = DBNull.Value;

		/// <summary>
		/// False when the Log folder is missing; every write method then returns at once.
		/// </summary>
		private Boolean LogPresent = false;

		/// <summary>
		/// Handle from LogOpen. It stays 0 when nothing was opened, and the finalizer skips
		/// LogClose in that case.
		/// </summary>
		private UInt32 _Id = 0;

		#region Externals --------------------------------------------------------

		[DllImport("Logger.dll")]
		static extern UInt32 LogOpen( [MarshalAs(UnmanagedType.LPWStr)]String Name, ref UInt32 Id );

		[DllImport("Logger.dll")]
		static extern UInt32 LogWrite( UInt32 Id, IntPtr Message );

        [DllImport("Logger.dll")]
        static extern UInt32 LogClose(UInt32 Id);

		#endregion ----------------------------------------------------------------

		#region Public enums -----------------------------------------------------

		/// <summary>
		/// Message types.
		/// </summary>
		public enum MessageType
		{
			/// <summary>
			/// Meter originated message.
			/// </summary>
			In      = 1,
			/// <summary>
			/// MELTARIX originated message.
			/// </summary>
			Out     = 2,
			/// <summary>
			/// Test message.
			/// </summary>
			Test    = 3,
			/// <summary>
			/// Error message.
			/// </summary>
			Error   = 4,
			/// <summary>
			/// Warning message.
			/// </summary>
			Warning = 5,
			/// <summary>
			/// Informational message.
			/// </summary>
			Info    = 6,
			/// <summary>
			/// Debug message.
			/// </summary>
			Debug   = 7,
			/// <summary>
			/// Release message.
			/// </summary>
			Release = 8,
			/// <summary>
			/// Important message.
			/// </summary>
			Important = 9,
			/// <summary>
			/// Message sent to the meter.
			/// </summary>
			Send    = Out,
			/// <summary>
			/// Message received from the meter.
			/// </summary>
			Receive = In,
		}

		#endregion ---------------------------------------------------------------

		/// <summary>
		/// Log file constructor, opens writing to the log file.
		/// </summary>
		/// <param name="Name">Log file name.</param>
		public Log(String Name)
		{
			// Logging is on only if a Log folder exists next to the executable, so creating or
			// removing that folder switches it without configuration.
			LogPresent = Directory.Exists( Application.StartupPath + @"\Log" );

			if( LogPresent == false ) { return; }

			UInt32 st = LogOpen( Name, ref _Id );

			if( st != LOG_OK ) { throw( new Exception( "Failed to open log file." ) ); }
		}

		/// <summary>
		/// Log file destructor, closes writing to the log file.
		/// </summary>
		~Log()
		{
			// Runs on the finalizer thread at an unpredictable time, so the file stays open until
			// this object is collected.
			if( _Id != 0 )
			{
				LogClose( _Id );
			}
		}

		/// <summary>
		/// Writes a log message into the log file.
		/// </summary>
		/// <param name="Msg">Message to write.</param>
		public void Write( Message Msg )
		{
			if( LogPresent == false ) { return; }

			try
			{
				lock( LockObj )
				{
					// Only the MsgStruct header is copied. Attachments.Array still points into
					// memory owned by Msg, so Msg must not be disposed before LogWrite returns.
					IntPtr p = System.Runtime.InteropServices.Marshal.AllocHGlobal( System.Runtime.InteropServices.Marshal.SizeOf( Msg._Msg ) );
					System.Runtime.InteropServices.Marshal.StructureToPtr( Msg._Msg, p, false );
					LogWrite( _Id, p );
					System.Runtime.InteropServices.Marshal.FreeHGlobal( p );
				}
			}
			catch( Exception Exc )
			{
				// On any failure the message goes to the Windows Application event log under the
				// source MELTARIXLog. Exceptions raised here are not caught and reach the caller
				// of Write.
				if( EventLog.SourceExists( "MELTARIXLog" ) == false )
				{
					EventLog.CreateEventSource( "MELTARIXLog", "Application" );
				}

				EventLog eventLog = new EventLog( "Application", ".", "MELTARIXLog" );
				eventLog.WriteEntry( String.Format( "An exception has occured while trying to log message:\n\n{0}\n\nSource: {1}\n\nException:\n  {2}", Msg.ToString(), Exc.Source, Exc.Message ), EventLogEntryType.Error );
			}
		}

		/// <summary>
		/// Writes an exception into the log file.
		/// </summary>
		/// <param name="ProcId">Process id.</param>
		/// <param name="Ex">Exception.</param>
		/// <param name="Format">Log message format string.</param>
		/// <param name="args">Log message format string parameters.</param>
		public void WriteException( UInt64 ProcId, Exception Ex, String Format, params Object[] args )
		{
			if( LogPresent == false ) { return; }

			// Message owns unmanaged memory, and using frees it right after Write.
			using( Message m = new Message( ProcId, MessageType.Error ) )
			{
				// The format is applied only when it is non-empty. Each AddComment returns false
				// once ten attachments exist, and the remaining comments are then dropped.
				if( String.IsNullOrEmpty( Format ) == false ) { m.AddComment( string.Format(Format, args ) ); }
				m.AddComment( String.Format( "Exception: {0}", Ex.GetType().FullName ) );
				m.AddComment( Ex.Message );
				m.AddComment( "Stack: " + Ex.StackTrace );
				m.AddComment( "Source: " + Ex.Source );
				m.AddComment( "Target: " + Ex.TargetSite );
				this.Write( m );
			}
			// Recurses once per nested inner exception; each one becomes its own Error message
			// under the same ProcId.
			if( Ex.InnerException != null ) { this.WriteException( ProcId, Ex.InnerException, "InnerException" ); }
		}

		/// <summary>
		/// Writes an error into the log file.
		/// </summary>
		/// <param name="ProcId">Process id.</param>
		/// <param name="Format">Log message format.</param>
		/// <param name="args">Log message format string parameters.</param>
		public void WriteError( UInt64 ProcId, String Format, params Object[] args )
		{
			if( LogPresent == false ) { return; }

			using( Message m = new Message( ProcId, MessageType.Error ) )
			{
				// Braces meant as literal text must be doubled, or String.Format throws
				// FormatException.
				m.AddComment( String.Format( Format, args ) );
				this.Write( m );
			}
		}

		/// <summary>
		/// Writes an info message into the log file.
		/// </summary>
		/// <param name="ProcId">Process id.</param>
		/// <param name="Format">Log message format.</param>
		/// <param name="args">Log message format string parameters.</param>
		public void WriteInfo( UInt64 ProcId, String Format, params Object[] args )
		{
			if( LogPresent == false ) { return; }

			using( Message m = new Message( ProcId, MessageType.Info ) )
			{
				m.AddComment( String.Format( Format, args ) );
				this.Write( m );
			}
		}

		/// <summary>
		/// Writes an test message into the log file.
		/// </summary>
		/// <param name="ProcId">Process id.</param>
		/// <param name="Format">Log message format.</param>
		/// <param name="args">Log message format string parameters.</param>
		public void WriteTest( UInt64 ProcId, String Format, params Object[] args )
		{
			if( LogPresent == false ) { return; }

			using( Message m = new Message( ProcId, MessageType.Test ) )
			{
				m.AddComment( String.Format( Format, args ) );
				this.Write( m );
			}
		}

		/// <summary>
		/// Writes an warning message into the log file.
		/// </summary>
		/// <param name="ProcId">Process id.</param>
		/// <param name="Format">Log message format.</param>
		/// <param name="args">Log message format string parameters.</param>
		public void WriteWarning( UInt64 ProcId, String Format, params Object[] args )
		{
			if( LogPresent == false ) { return; }

			using( Message m = new Message( ProcId, MessageType.Warning ) )
			{
				m.AddComment( String.Format( Format, args ) );
				this.Write( m );
			}
		}

		/// <summary>
		/// This class defines the structure that should be used while 
		/// working with log file.
		/// </summary>
		public class Message : IDisposable
		{
			#region Internal enums ---------------------------------------------------

			/// <summary>
			/// The native logger reads these numeric tags, so existing values must keep their
			/// numbers.
			/// </summary>
			internal enum AttachmentType
			{
				Ref      = 1,
				Comment  = 2,
				ByteArray = 3,
				DevId = 4,
				CosemData = 5,
				DateTime = 6,
				TimePeriod = 7,
			}

			#endregion ---------------------------------------------------------------

			#region Structures -------------------------------------------------------

			/// <summary>
			/// Pack = 1 removes padding: Time is at offset 0, Id at 8, Type at 16 and Attachments
			/// at 20. That gives 32 bytes in a 64-bit process and 28 bytes in a 32-bit one.
			/// </summary>
			[StructLayout( LayoutKind.Sequential, Pack = 1 )]
			public struct MsgStruct
			{
                [MarshalAs(UnmanagedType.I8)]
                public Int64 Time; // UTC.

                [MarshalAs(UnmanagedType.I8)]
				public UInt64 Id;

                [MarshalAs(UnmanagedType.I4)]
                public MessageType Type;

				[MarshalAs( UnmanagedType.Struct )]
				public MsgAttachments Attachments;
			}
		  
			/// <summary>
			/// With Pack = 4 the pointer sits at offset 4 in both 32-bit and 64-bit processes: 8 or
			/// 12 bytes in total.
			/// </summary>
			[StructLayout( LayoutKind.Sequential, Pack = 4 )]
			public struct MsgAttachments
			{
                [MarshalAs(UnmanagedType.I4)]
                public Int32 Count;

				[MarshalAs( UnmanagedType.SysInt )]
				public IntPtr Array;
			}
			  
			/// <summary>
			/// Each attachment is a type tag plus a pointer to its own unmanaged block. The tag
			/// decides how Dispose frees the block and how ToString reads it.
			/// </summary>
			[StructLayout( LayoutKind.Sequential, Pack = 4 )]
			internal struct MsgAttachment
			{
				[MarshalAs( UnmanagedType.I4 )]
				public AttachmentType Type;

				[MarshalAs( UnmanagedType.SysInt )]
				public IntPtr Pointer;

				public MsgAttachment( AttachmentType T, IntPtr P )
				{
					this.Type = T;
					this.Pointer = P;
				}
			}

			/// <summary>
			/// StructureToPtr makes a native UTF-16 copy of Str, which DestroyStructure in Dispose
			/// frees before the block itself.
			/// </summary>
			[StructLayout( LayoutKind.Sequential, Pack = 4 )]
			internal struct AtcString
			{
				[MarshalAs( UnmanagedType.LPWStr )]
				public string Str;

				public AtcString( string T ) { this.Str = T; }
			}

			/// <summary>
			/// Array points to a separate block owned by this attachment; Dispose frees it through
			/// the copied pointer.
			/// </summary>
			[StructLayout( LayoutKind.Sequential, Pack = 4 )]
			internal struct AtcByteArray
			{
				[MarshalAs( UnmanagedType.I4 )]
				public Int32 Count;

				[MarshalAs( UnmanagedType.SysInt )]
				public IntPtr Array;

				/// <summary>
				/// Memory is allocated as soon as the struct is built; a null array throws
				/// NullReferenceException at A.Length.
				/// </summary>
				public AtcByteArray( byte[] A )
				{
					Count = A.Length;
					Array = System.Runtime.InteropServices.Marshal.AllocHGlobal( Count );
					System.Runtime.InteropServices.Marshal.Copy( A, 0, Array, Count );
				}
			}

			/// <summary>
			/// When Internal is true, ToString prints "Internal" instead of Origin.
			/// </summary>
			[StructLayout( LayoutKind.Sequential, Pack = 4 )]
			internal struct AtcDeviceId
			{
				[MarshalAs( UnmanagedType.Bool )]
				public bool Internal;

				[MarshalAs( UnmanagedType.LPWStr )]
				public string Origin;

				[MarshalAs( UnmanagedType.I4 )]
				public Int32 Id;

				public AtcDeviceId( bool IsInternal, string DevOrigin, Int32 DevId )
				{
					Internal = IsInternal;
					Origin = DevOrigin;
					Id = DevId;
				}
			}

			/// <summary>
			/// One Int64 holding a Windows file time, which ToString reads back with FromFileTime.
			/// </summary>
			[StructLayout( LayoutKind.Sequential, Pack = 8 )]
			internal struct AtcDateTime
			{
				[MarshalAs( UnmanagedType.I8 )]
				public Int64 Time;

				public AtcDateTime( Int64 T ) { this.Time = T; }
			}

			[StructLayout( LayoutKind.Sequential, Pack = 8 )]
			internal struct AtcTimePeriod
			{
				[MarshalAs( UnmanagedType.I8 )]
				public Int64 Start;

				[MarshalAs( UnmanagedType.I8 )]
				public Int64 End;

				public AtcTimePeriod( Int64 T1, Int64 T2 ) { this.Start = T1; this.End = T2; }
			}

			#endregion ---------------------------------------------------------------

			#region Constants --------------------------------------------------------

			/// <summary>
			/// The pointer array is sized once in the constructor, for example 10 * 8 = 80 bytes in
			/// a 64-bit process. Each Add method returns false when it is full instead of growing
			/// it.
			/// </summary>
			private const int MaxAttachments = 10;

			#endregion ---------------------------------------------------------------

			private bool    _disposed = false;
			/// <summary>
			/// Public so Log.Write can marshal it directly.
			/// </summary>
			public MsgStruct   _Msg;

			/// <summary>
			/// Log message type.
			/// </summary>
			public MessageType Type
			{
				get { return _Msg.Type; }
			}

			/// <summary>
			/// The constructor of the log message.
			/// </summary>
			/// <param name="Id">Unique process id.</param>
			/// <param name="Type">Log message type.</param>
			public Message( UInt64 Id, MessageType Type )
			{
                // ToFileTime converts local time to UTC 100-ns ticks since 1601, so the stored
                // value is UTC; ToString converts it back to local time.
                _Msg.Time = System.DateTime.Now.ToFileTime();
				_Msg.Id   = Id;
				_Msg.Type = Type;
				_Msg.Attachments.Count = 0;
				_Msg.Attachments.Array = System.Runtime.InteropServices.Marshal.AllocHGlobal( MaxAttachments * IntPtr.Size );
			}

			/// <summary>
			/// Destructor.
			/// </summary>
			~Message()
			{
				// Frees unmanaged memory when no using block disposed the message. Dispose does
				// not suppress finalization, so this still runs later and returns at once.
				this.Dispose();
			}

			/// <summary>
			/// Frees the message.
			/// </summary>
			public void Dispose()
			{
				// Makes Dispose safe to call twice, which the finalizer relies on.
				if( _disposed == true ) { return; }

				// Free order: the content inside the payload (native string or byte buffer), then
				// the payload block, then the MsgAttachment block, and finally the pointer array.
				for( int i = 0; i < _Msg.Attachments.Count; ++ i )
				{
					IntPtr p  = this.get_ptr( i );
					MsgAttachment m = (MsgAttachment) this.ptr_to_struct( p, typeof( MsgAttachment ) );

					switch( m.Type )
					{
						case AttachmentType.Ref:
						case AttachmentType.Comment:
							System.Runtime.InteropServices.Marshal.DestroyStructure( m.Pointer, typeof( AtcString ) );
							break;

						case AttachmentType.DateTime:
							// Frees nothing for an all-integer struct and only keeps the pattern
							// uniform.
							System.Runtime.InteropServices.Marshal.DestroyStructure( m.Pointer, typeof( AtcDateTime ) );
							break;

						case AttachmentType.TimePeriod:
							System.Runtime.InteropServices.Marshal.DestroyStructure( m.Pointer, typeof( AtcTimePeriod ) );
							break;

						case AttachmentType.DevId:
							System.Runtime.InteropServices.Marshal.DestroyStructure( m.Pointer, typeof( AtcDeviceId ) );
							break;

						case AttachmentType.ByteArray:
						case AttachmentType.CosemData:
						{
							// The byte buffer is a separate allocation, so it is freed through the
							// copied Array pointer before its holder at 641.
							AtcByteArray a = (AtcByteArray) this.ptr_to_struct( m.Pointer, typeof( AtcByteArray ) );
							System.Runtime.InteropServices.Marshal.FreeHGlobal( a.Array );
						}
						break;
					}

					System.Runtime.InteropServices.Marshal.FreeHGlobal( m.Pointer );
					System.Runtime.InteropServices.Marshal.FreeHGlobal( p );
				}

				System.Runtime.InteropServices.Marshal.FreeHGlobal( _Msg.Attachments.Array );

				_disposed = true;
			}

			/// <summary>
			/// Adds reference to log message.
			/// </summary>
			/// <param name="Name">Reference name.</param>
			/// <param name="Id">Reference id.</param>
			public bool AddReference( string Name, string Id )
			{
				// Disposal is checked first because the pointer array no longer exists after
				// Dispose; capacity is checked second.
				if( _disposed == true ) { return( false ); }

				if( _Msg.Attachments.Count == MaxAttachments ) { return( false ); }

				// Stored as one string: Name "req" with Id "42" gives "req:42".
				add_ptr( struct_to_ptr( new MsgAttachment( AttachmentType.Ref, struct_to_ptr( new AtcString( Name + ":" + Id ) ) ) ) );

				return( true );
			}

			/// <summary>
			/// Adds a comment to the log message.
			/// </summary>
			/// <param name="Comment">Comment to add.</param>
			public bool AddComment( String Comment )
			{
				if( _disposed == true ) { return( false ); }

				if( _Msg.Attachments.Count == MaxAttachments ) { return( false ); }

				// Backslashes become "|" and angle brackets become parentheses, so "a\b<c>" is
				// stored as "a|b(c)". A null Comment throws NullReferenceException here.
				Comment = Comment.Replace( @"\", "|" );
				Comment = Comment.Replace( "<", "(" );
				Comment = Comment.Replace( ">", ")" );

				add_ptr( struct_to_ptr( new MsgAttachment( AttachmentType.Comment, struct_to_ptr( new AtcString( Comment ) ) ) ) );

				return( true );
			}

			/// <summary>
			/// Adds a byte array to the log message.
			/// </summary>
			/// <param name="Array">Array to add.</param>
			public bool AddByteArray( Byte[] Array )
			{
				if( _disposed == true ) { return( false ); }

				if( _Msg.Attachments.Count == MaxAttachments ) { return( false ); }

				add_ptr( struct_to_ptr( new MsgAttachment( AttachmentType.ByteArray, struct_to_ptr( new AtcByteArray( Array ) ) ) ) );

				return( true );
			}

			/// <summary>
			/// Adds an internal device id to the log message.
			/// </summary>
			/// <param name="Id">Device id to add.</param>
			public bool AddDeviceId( int Id )
			{
				if( _disposed == true ) { return( false ); }

				if( _Msg.Attachments.Count == MaxAttachments ) { return( false ); }


                // Printed by ToString as "device: 5 Internal" for Id 5.
                add_ptr( struct_to_ptr( new MsgAttachment( AttachmentType.DevId, struct_to_ptr( new AtcDeviceId( true, "", Id ) ) ) ) );

				return( true );
			}

			/// <summary>
			/// Adds an external device id to the log message.
			/// </summary>
			/// <param name="Origin">Origin device id belongs to.</param>
			/// <param name="Id">Device id to add.</param>
			public bool AddDeviceId( String Origin, int Id )
			{
				if( _disposed == true ) { return( false ); }

				if( _Msg.Attachments.Count == MaxAttachments ) { return( false ); }

                add_ptr( struct_to_ptr( new MsgAttachment( AttachmentType.DevId, struct_to_ptr( new AtcDeviceId( false, Origin, Id ) ) ) ) );

				return( true );
			}

			/// <summary>
			/// Adds a COSEM data set to the log message.
			/// </summary>
			/// <param name="Array">COSEM data set to add.</param>
			public bool SelraNixData( Byte[] Array )
			{
				if( _disposed == true ) { return( false ); }

				if( _Msg.Attachments.Count == MaxAttachments ) { return( false ); }

				// Stored with the CosemData tag, so ToString labels it "cosem" instead of "bytes".
				add_ptr( struct_to_ptr( new MsgAttachment( AttachmentType.CosemData, struct_to_ptr( new AtcByteArray( Array ) ) ) ) );

				return( true );
			}

			/// <summary>
			/// Adds the time stamp to the log message.
			/// </summary>
			/// <param name="Time">Time stamp (UTC) to add.</param>
			public bool AddDateTime( Int64 Time )
			{
				if( _disposed == true ) { return( false ); }

				if( _Msg.Attachments.Count == MaxAttachments ) { return( false ); }

				// Time must be a file time, since ToString decodes it with FromFileTime.
				add_ptr( struct_to_ptr( new MsgAttachment( AttachmentType.DateTime, struct_to_ptr( new AtcDateTime( Time ) ) ) ) );

				return( true );
			}

			/// <summary>
			/// Adds a time period to the log message.
			/// </summary>
			/// <param name="T1">The starting time (UTC) for the time period.</param>
			/// <param name="T2">The ending time (UTC) for the time period.</param>
			public bool AddTimePeriod( Int64 T1, Int64 T2 )
			{
				if( _disposed == true ) { return( false ); }

				if( _Msg.Attachments.Count == MaxAttachments ) { return( false ); }

				add_ptr( struct_to_ptr( new MsgAttachment( AttachmentType.TimePeriod, struct_to_ptr( new AtcTimePeriod( T1, T2 ) ) ) ) );

				return( true );
			}

			/// <summary>
			/// Returns a string representation for log message.
			/// </summary>
			/// <returns>The message as a string.</returns>
			public override string ToString()
			{
				// Kept when reading any attachment throws; the exception is swallowed so the
				// header line still prints.
				string t = "  <unknown>";

				try {
					String[] s = new String[ _Msg.Attachments.Count ];
					for( int i = 0; i < _Msg.Attachments.Count; ++ i )
					{
						IntPtr p = System.Runtime.InteropServices.Marshal.ReadIntPtr( _Msg.Attachments.Array, i * IntPtr.Size );
						MsgAttachment a = (MsgAttachment) ptr_to_struct( p, typeof( MsgAttachment ) );

						switch( a.Type )
						{
							case AttachmentType.DateTime:
							{
								AtcDateTime d = (AtcDateTime) ptr_to_struct( a.Pointer, typeof( AtcDateTime ) );
                                s[i] = String.Format("  time: {0}", System.DateTime.FromFileTime(d.Time).ToString("yyyy/MM/dd HH:mm:ss"));
							}
							break;

							case AttachmentType.TimePeriod:
							{
								AtcTimePeriod d = (AtcTimePeriod) ptr_to_struct( a.Pointer, typeof( AtcTimePeriod ) );
                                s[i] = String.Format("  period: {0}, {1}",
                                                    System.DateTime.FromFileTime(d.Start).ToString("yyyy/MM/dd HH:mm:ss"),
                                                    System.DateTime.FromFileTime(d.End).ToString("yyyy/MM/dd HH:mm:ss"));
							}
							break;

							case AttachmentType.ByteArray:
							case AttachmentType.CosemData:
							{
								AtcByteArray d = (AtcByteArray) ptr_to_struct( a.Pointer, typeof( AtcByteArray ) );
								String[] b_s = new String[ d.Count ];
								// Each byte becomes two uppercase hex digits with no separator: {
								// 0x0A, 0xFF } gives "0AFF".
								for( int j = 0; j < d.Count; ++j ) { b_s[ j ] = System.Runtime.InteropServices.Marshal.ReadByte( d.Array, j ).ToString( "X2" ); }
								s[ i ] = String.Format( "  {0}: {1}", ( a.Type == AttachmentType.ByteArray ? "bytes" : "cosem" ), String.Join( "", b_s ) );
							}
							break;

							case AttachmentType.DevId:
							{
								AtcDeviceId d = (AtcDeviceId) ptr_to_struct( a.Pointer, typeof( AtcDeviceId ) );
								s[ i ] = String.Format( "  device: {0} {1}", d.Id, d.Internal ? "Internal" : d.Origin );
							}
							break;

							case AttachmentType.Ref:
							case AttachmentType.Comment:
							{
								AtcString d = (AtcString) ptr_to_struct( a.Pointer, typeof( AtcString ) );
								s[ i ] = String.Format( "  {0}: {1}", ( a.Type == AttachmentType.Ref ? "ref" : "comment" ), d.Str );
							}
							break;

							default: s[ i ] = "  <unknown attachment>"; break;
						}
					}
					t = String.Join( "\n", s );
				}
				catch( Exception ) { }

				// The header shows only the local time of day, so messages from different days
				// look alike.
				return String.Format( "( id = {0}, type = {1}, time = {2} )\n[\n{3}\n]", _Msg.Id, _Msg.Type, System.DateTime.FromFileTime(_Msg.Time).ToString("HH:mm:ss"), t );
			}

            #region Private methods --------------------------------------------------

			private IntPtr struct_to_ptr( object S )
			{
                IntPtr P = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(S));
                // false because the freshly allocated block holds no old content to destroy.
                System.Runtime.InteropServices.Marshal.StructureToPtr(S, P, false);
				return( P );
			}

			private object ptr_to_struct( IntPtr P, Type T )
			{
                return System.Runtime.InteropServices.Marshal.PtrToStructure(P, T);
			}

            private void add_ptr(IntPtr P)
            {
                // Writes slot Count and then increments it. There is no bounds check here, so
                // callers must test Count against MaxAttachments first.
                System.Runtime.InteropServices.Marshal.WriteIntPtr(_Msg.Attachments.Array, _Msg.Attachments.Count * IntPtr.Size, P);
                ++_Msg.Attachments.Count;
            }

			private IntPtr get_ptr( int I )
			{
                return System.Runtime.InteropServices.Marshal.ReadIntPtr(_Msg.Attachments.Array, I * IntPtr.Size);
			}

			#endregion -----------------------------------------------------------
		}
	}
}
