using System;

namespace SetupApiWrapper
{
	/// <summary>
	/// An INF file opened through SetupApi, and the lines found in it.
	/// </summary>
	public class InfFile : InfError
	{
		#region Locale Data
		/// <summary>
		/// The INF file path.
		/// </summary>
		protected string		_file			= null;
		/// <summary>
		/// The SetupApi handle, INVALID_HANDLE until Open succeeds.
		/// </summary>
		protected IntPtr		_handle			= Native.INVALID_HANDLE;
		#endregion

		public InfFile( string file )
		{
			_file	= file;
		}

		/// <summary>
		/// Opens the file.
		/// </summary>
		/// <returns>0 on success, otherwise the win32 error code.</returns>
		public uint Open()
		{
			ResetError();
			uint	errorLine;
			_handle	= Native.SetupOpenInfFile( _file, null, Native.INF_STYLE_WIN4, out errorLine );
			if ( _handle == Native.INVALID_HANDLE )
			{
				GetLastError();
				_lastMessage	= String.Format(
					"Error opening file '{0}',\r\n  message = \"{1}\"",
					_file, LastMessage
				);
			}
			return LastError;
		}

		/// <summary>
		/// The first line of a section, or null when there is no such section.
		/// </summary>
		public InfLine FindFirstLine( string section )
		{
			return FindFirstKey( section, null );
		}

		/// <summary>
		/// The line of a section with this key, or null when there is none.
		/// </summary>
		public InfLine FindFirstKey( string section, string key )
		{
			ResetError();
			Line	line	= new Line( section, _file );
			if ( !line.FindFirst( _handle, key ) )
			{
				GetLastError();
				return null;
			}
			return line;
		}

		/// <summary>
		/// An InfLine positioned by SetupFindFirstLine.
		/// </summary>
		private class Line : InfLine
		{
			public Line( string section, string file )
			{
				_section	= section;
				_file		= file;
			}

			public bool FindFirst( IntPtr handle, string key )
			{
				return Native.SetupFindFirstLine( handle, _section, key, ref _context ) != 0;
			}
		}
	};

}
