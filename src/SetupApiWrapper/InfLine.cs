using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;

namespace SetupApiWrapper
{
	/// <summary>
	/// Implements some common code seen in INF Device/Class parsing routines.
	/// </summary>
	public abstract class InfLine : InfError
	{
		#region Locale Data
		/// <summary>
		/// The INF section being parsed.
		/// </summary>
		protected string		_section		= null;
		/// <summary>
		/// The INF file being parsed.
		/// </summary>
		protected string		_file			= null;
		/// <summary>
		/// Keeps track of where we are in an .INF file as we walk through lines of data.
		/// </summary>
		protected Native.INFCONTEXT		_context	= new Native.INFCONTEXT();
		#endregion

		#region Properties
		/// <summary>
		/// The INF section being parsed, or "&lt;null&gt;" when none is set.
		/// </summary>
		public string Section
		{
			get
			{
				// Gives error messages built from Section a visible placeholder when no section is
				// set.
				return _section == null ? "<null>" : _section;
			}
		}
		/// <summary>
		/// The INF file being parsed, or "&lt;null&gt;" when none is set.
		/// </summary>
		public string FilePath
		{
			get
			{
				return _file == null ? "<null>" : _file;
			}
		}
		#endregion

		#region Additional Overrides

		/// <summary>
		/// Keep track of current location in .INF file.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return String.Format("Section = {0}, FilePath = {1}", Section, FilePath);
		}
		#endregion		// Additional Overrides


		#region Parsing Methods
		/// <summary>
		/// Moves the context to the next line of the current section.
		/// </summary>
		/// <returns></returns>
		public uint FindNextLine()
		{
			ResetError();
			// The same context is passed as input and output, so a successful call advances it in
			// place.
			if ( Native.SetupFindNextLine( ref _context, ref _context ) == 0 )
			{
				// Must come before the next statement: it replaces _lastMessage with the system
				// text, which is then wrapped with the section and file.
				GetLastError();
				_lastMessage	= String.Format(
					"Error finding next line in section '{0}' of file '{1}',\r\n  message = \"{2}\"",
					Section, FilePath, LastMessage
				);
			}
			return LastError;
		}

		/// <summary>
		/// This function is used to walk the file considering each pair of 
		/// item = value pairs used in an INF file. It is common to need to 
		/// walk/consider each line, until the one of interest is located.
		/// </summary>
		/// <param name="key">This string matches the token being search for in
		/// the item column.</param>
		/// <returns>Returns the last error code.</returns>
		public uint FindNextMatchLine( string key )
		{
			ResetError();
			// The search starts from the line the context already points at. A match replaces the
			// context.
			if ( Native.SetupFindNextMatchLine( ref _context, key, ref _context ) == 0 )
			{
				GetLastError();
				_lastMessage	= String.Format(
					"Error finding match for '{0}' in section '{1}' of file '{2}',\r\n  message = \"{3}\"",
					key, Section, FilePath, LastMessage
				);
			}
			return LastError;
		}
		#endregion

		#region Section Parsing Methods
		/// <summary>
		/// This method is used to obtain the number of fields associated with the
		/// current line in question (e.g. <Item> = <Value1> <Value2> ... <ValueN>)
		/// </summary>
		/// <returns>uint</returns>
		public uint GetFieldCount( out int count )
		{
			ResetError();
			// A count of zero is always handled as a failure: the win32 last error is read and the
			// message rebuilt.
			count = Native.SetupGetFieldCount( ref _context );
			if ( count == 0 )
			{
				GetLastError();
				_lastMessage	= String.Format(
					"Error getting field count in file '{0}',\r\n  message = \"{1}\"",
					FilePath, LastMessage
				);
			}
			return LastError;
		}
		public int GetFieldCount()
		{
			int	count;
			// The error code is dropped. Read LastError or LastMessage to tell a failed call from
			// a zero count.
			GetFieldCount( out count );
			return count;
		}


		/// <summary>
		/// This function simply returns the line item at the current offset in the file.
		/// </summary>
		/// <returns></returns>
		public uint GetLineText( out string line )
		{
			// Unlike the other readers, this writes both the code and the message directly. On
			// success the message becomes null.
			return _lastError = InternalGetLineText( out _lastMessage, out line );
		}
		/// <summary>
		/// This function simply returns the line item at the current offset in the file.
		/// </summary>
		/// <returns></returns>
		public string GetLineText()
		{
			string line;
			GetLineText( out line );
			return line;
		}


		/// <summary>
		/// A convenience method to read an integer value from the database.
		/// </summary>
		/// <param name="fieldNum"></param>
		/// <param name="intVal"></param>
		/// <returns></returns>
		public uint GetInteger( int fieldNum, out int intVal )
		{
			ResetError();
			// In SetupApi, field 0 is the key of the line and value fields are numbered from 1.
			if ( Native.SetupGetIntField( ref _context, fieldNum, out intVal ) == 0 )
			{
				// Forces 0 whatever the native call wrote, so a caller that ignores the code reads
				// 0.
				intVal			= 0;
				GetLastError();
				string	errorMessage, line;
				// The line text only enriches the message. Its own failure is reduced to
				// "<unknown>" and does not replace the error code already recorded.
				if ( InternalGetLineText( out errorMessage, out line ) != 0 )
				{
					line = "<unknown>";
				}

				_lastMessage	= String.Format(
					"Error getting integer value from field {0} of line '{1}'\r\n in section [{2}] of file '{3}',\r\n  message = \"{4}\"",
					fieldNum, line, Section, FilePath, LastMessage
				);
			}
			return LastError;
		}
		/// <summary>
		/// A convenience method to read an integer value from the database.
		/// </summary>
		/// <param name="fieldNum"></param>
		/// <returns></returns>
		public int GetInteger( int fieldNum )
		{
			int	intVal	= 0;
			GetInteger( fieldNum, out intVal );
			return intVal;
		}


		/// <summary>
		/// A convenience method to read a binary field of data from the database.
		/// </summary>
		/// <param name="fieldnum"></param>
		/// <param name="bytes"></param>
		/// <returns></returns>
		public uint GetBinary( int fieldnum, out byte[] bytes )
		{
			ResetError();
			bytes = null;
			int		success;
			uint	requiredSize;

			// The first call passes no buffer and only asks for the size the field needs.
			if ( (success = Native.SetupGetBinaryField( ref _context, fieldnum, null, 0, out requiredSize )) == 0 )
			{
				GetLastError();
				string	errorMessage, line;
				if ( InternalGetLineText( out errorMessage, out line ) != 0 )
				{
					line = "<unknown>";
				}

				_lastMessage	= String.Format(
					"Error reading binary value from field {0} of line '{1}'\r\n  in section [{2}] in file '{3}',\r\n  message = \"{4}\"",
					fieldnum, line, Section, FilePath, LastMessage
				);
			}
			else
			{
				// The second call fills a buffer of exactly the reported size.
				bytes		= new byte[ requiredSize ];
				if ( (success = Native.SetupGetBinaryField( ref _context, fieldnum, bytes, bytes.Length, out requiredSize )) == 0 )
				{
					bytes		= null;
					GetLastError();
				}
			}
			return LastError;
		}
		/// <summary>
		/// A convenience method to read a binary field of data from the database.
		/// </summary>
		/// <param name="fieldnum"></param>
		/// <returns></returns>
		public byte[] GetBinary( int fieldnum )
		{
			byte[]	bytes;
			GetBinary( fieldnum, out bytes );
			return bytes;
		}


		/// <summary>
		/// A convenience method to read a multi-string value from the database.
		/// </summary>
		/// <param name="fieldNum"></param>
		/// <param name="strVals"></param>
		/// <returns></returns>
		public uint GetMultiString( int fieldNum, out string[] strVals )
		{
			ResetError();
			uint			requiredSize;
			int				success;
			byte[]			bytes		= null;
			strVals		= null;

			// Same two-call sizing as GetBinary: size query first, then a fill into a buffer of
			// that size.
			if ( (success = Native.SetupGetMultiSzField( ref _context, fieldNum, null, 0, out requiredSize )) == 0 )
			{
				GetLastError();
				string		errorMessage, line;
				if ( InternalGetLineText( out errorMessage, out line ) != 0 )
				{
					line = "<unknown>";
				}

				_lastMessage	= String.Format(
					"Error reading multi-string value from field {0} of line '{1}'\r\n  in section [{2}] in file '{3}',\r\n  message = \"{4}\"",
					fieldNum, line, Section, FilePath, LastMessage
				);
			}
			else
			{
				bytes		= new byte[ requiredSize ];

				if ( (success = Native.SetupGetMultiSzField( ref _context, fieldNum, bytes, bytes.Length, out requiredSize )) != 0 )
				{
					StringBuilder			sb		= new StringBuilder();
					List< string >			list	= new List< string >();
					// Seeded non-zero so that a leading zero byte ends an empty item instead of
					// ending the list.
					byte					prevB	= (byte) '\x01';

					// Items are zero-terminated and the list ends with an extra zero. Each byte
					// becomes one char. Example: 'a',0,'b','c',0,0 gives {"a","bc"}.
					foreach ( byte b in bytes )
					{
						if ( b != 0 ) sb.Append( (char) b );
						else
						{
							// A second consecutive zero ends the list; any bytes after it are
							// ignored.
							if ( prevB == 0 ) break;
							list.Add( sb.ToString() );
							sb.Length = 0;
						}

						prevB = b;
					}

					// Characters after the last zero byte are never added, so an item without its
					// terminator is dropped.
					strVals		= list.ToArray();
				}
				else
				{
					GetLastError();
				}
			}
			return LastError;
		}
		/// <summary>
		/// A convenience method to read a multi-string value from the database.
		/// </summary>
		/// <param name="fieldNum"></param>
		/// <returns></returns>
		public string[] GetMultiString( int fieldNum )
		{
			string[]		list;
			GetMultiString( fieldNum, out list );
			return list;
		}


		/// <summary>
		/// A convenience method to read a string value from the database.
		/// </summary>
		/// <param name="fieldNum"></param>
		/// <param name="strVal"></param>
		/// <returns></returns>
		public uint GetString( int fieldNum, out string	strVal )
		{
			uint							requiredSize			= 0;
			// The first attempt uses 100 characters; longer values are read again below with the
			// size the first call reports.
			StringBuilder					stringBuilder	= new StringBuilder( 100 );

			ResetError();

			int				success;
			success = Native.SetupGetStringField( ref _context, fieldNum, stringBuilder, stringBuilder.Capacity, out requiredSize );
			// On an initial bad query, grow the string builder and try again to get the data.
			if ( requiredSize > stringBuilder.Capacity )
			{
				// The reported size counts the terminating null, so a capacity equal to it holds
				// the whole value.
				stringBuilder.Capacity	= (int) requiredSize;
				success = Native.SetupGetStringField( ref _context, fieldNum, stringBuilder, stringBuilder.Capacity, out requiredSize );
			}
			// If the extended query returned no data, process as any error.
			if ( success == 0 )
			{
				strVal			= null;
				GetLastError();
				string		line, errorMessage;
				if ( InternalGetLineText( out errorMessage, out line ) != 0 )
				{
					line = "<unknown>";
				}
				_lastMessage	= String.Format(
					"Error reading string value from field {0} of line '{1}'\r\n  in section [{2}] in file '{3}',\r\n  message = \"{4}\"",
					fieldNum, line, Section, FilePath, LastMessage
				);
			}
			else
			{
				// Set the internal string pointer to what was read from the file successfully
				strVal			= stringBuilder.ToString();
			}
			
			return LastError;
		}
		/// <summary>
		/// A convenience method to read a string value from the database.
		/// </summary>
		/// <param name="fieldNum"></param>
		/// <returns>string</returns>
		public string GetString( int fieldNum )
		{
			string	stringVal;
			GetString( fieldNum, out stringVal );
			return stringVal;
		}

		/// <summary>
		/// Reads the text of the line at the current context.  On failure the
		/// error message describes the problem and the line is null.
		/// </summary>
		/// <param name="errorMessage"></param>
		/// <param name="line"></param>
		/// <returns>0 on success, otherwise the win32 error code.</returns>
		private uint InternalGetLineText( out string errorMessage, out string line )
		{
			uint					requiredSize	= 0;
			// The first attempt uses 200 characters; longer lines are read again with the reported
			// size.
			StringBuilder			stringBuilder	= new StringBuilder( 200 );

			int						success;
			success = Native.SetupGetLineText( ref _context, IntPtr.Zero, null, null, stringBuilder, stringBuilder.Capacity, out requiredSize );
			// On an initial bad query, grow the string builder and try again to get the data.
			if ( requiredSize > stringBuilder.Capacity )
			{
				stringBuilder.Capacity	= (int) requiredSize;
				success = Native.SetupGetLineText( ref _context, IntPtr.Zero, null, null, stringBuilder, stringBuilder.Capacity, out requiredSize );
			}
			// If the extended query returned no data, process as any error.
			if ( success == 0 )
			{
				// The static overload leaves _lastError and _lastMessage untouched, so callers
				// that fetch the line only for a message keep their own error. requiredSize is
				// reused to carry the error code.
				requiredSize			= GetLastError( false );
				errorMessage			= String.Format(
					"Error reading INF line text in file '{0}',\r\n  message = \"{1}\"",
					FilePath, new Win32Exception( (int) requiredSize ).Message
				);
				line	= null;
			}
			else
			{
				// Zero doubles as the success code returned below.
				requiredSize		= 0;
				errorMessage		= null;
				line	= stringBuilder.ToString();
			}
			return requiredSize;
		}
		#endregion		// Section Parsing Methods


	};			// END class InfLine
}		// END namespace SetupApiWrapper
