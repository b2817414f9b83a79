using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SetupApiWrapper
{
	/// <summary>
	/// Provides a base class that traps and carries win32 API error codes and messages.
	/// 
	/// Also provides fairly standard LastError and LastMessage properties that 
	/// can be overridden, called from within handler methods, and returned
	/// without additional boilerplate error handling code.
	/// </summary>
	public abstract class InfError
	{
		#region Constants
		/// <summary>
		/// The win32 value returned when the last call succeeded.
		/// </summary>
		protected const uint ERROR_SUCCESS	= 0;
		#endregion

		#region Constructor/Finalizer

		/// <summary>
		/// Default constructor.
		/// </summary>
		protected InfError()
		{
		}
		#endregion

		#region Initialised Data

		/// <summary>
		/// The last win32 LastError is const'd on a per-instantiation basis, and there is
		/// no public means of writing to this property.
		/// </summary>
		protected uint _lastError	= ERROR_SUCCESS;
		/// <summary>
		/// A description of the last error encountered.
		/// </summary>
		protected string _lastMessage	= "";
		#endregion


		#region Error Chaining Properties

		/// <summary>
		/// Returns a description of the last error encountered.
		/// </summary>
		public virtual string LastMessage
		{
			get
			{
				return _lastMessage;
			}

		}

		/// <summary>
		/// Sets the description of the last error from a format string and its arguments.
		/// When no arguments are given, the first placeholder is filled with an empty value.
		/// </summary>
		public virtual uint SetLastMessage( string format, params string[] args )
		{
			// A null args array is handled like an empty one, so callers may pass null explicitly.
			int			count	= args == null ? 0 : args.Length;
			// At least one slot is always allocated, so a format with a {0} placeholder still
			// formats when no arguments are given. The unused slot is null and formats as empty.
			// Example: SetLastMessage("File {0}") yields "File ".
			string[]	a		= new string[ Math.Max( 1, count ) ];
			for ( int i = 0; i < count; i++ )
			{
				a[ i ] = args[ i ];
			}
			// Exploit the extra 0 argument when no args, or missing last argument.
			_lastMessage	= String.Format( format, (object[]) a );

			// Only the message changes; the stored error code is left as it was.
			return ERROR_SUCCESS;
		}

		/// <summary>
		/// This read-only property mimics the functionality built into a win32 application,
		/// where GetLastError() returns the value 0 (ERROR_SUCCESS) if the last function called
		/// was successful.
		/// </summary>
		public uint LastError
		{
			get
			{
				return _lastError;
			}

		}
		#endregion

		#region Helper Methods
		/// <summary>
		/// Every 'successful' call in this wrapper class should call this method
		/// before returning from method scope.
		/// </summary>
		/// <returns>ERROR_SUCCESS</returns>
		public virtual uint ResetError()
		{
			// Returns the new value so a caller can end with "return ResetError();".
			return _lastError	= ERROR_SUCCESS;
		}


		/// <summary>
		/// Maps the native error code carried by a Win32Exception to this instance's last error.
		/// </summary>
		/// <returns>0 = ERROR_SUCCESS, !0 = ERROR_???</returns>
		public virtual uint LastErrorFromException( Win32Exception e )
		{
			// The signed native code is reinterpreted, so a negative value becomes a large
			// unsigned one.
			_lastError	= (uint) e.NativeErrorCode;
			return LastError;
		}

		/// <summary>
		/// Returns the win32 error code set by the last platform invoke call.
		/// </summary>
		public static uint GetLastError( bool what )
		{
			// The parameter is not read. The value comes from the most recent platform invoke that
			// sets the last error, so any such call made in between replaces it.
			return (uint) Marshal.GetLastWin32Error();
		}

		/// <summary>
		/// Records the win32 error code set by the last platform invoke call, together
		/// with its description, as this instance's last error.
		/// </summary>
		public uint GetLastError()
		{
			// Must run before any other platform invoke in a failure path, or the code read
			// belongs to that later call.
			_lastError		= GetLastError( true );
			// The description is the system message for the code, in the system's display
			// language.
			_lastMessage	= new Win32Exception( (int) _lastError ).Message;
			return _lastError;
		}

		/// <summary>
		/// Records the last win32 error code and returns an empty string in x.
		/// </summary>
		public uint GetLastError( out string x )
		{
			x = "";
			return GetLastError();
		}
		#endregion

	};		// END class InfError

}		// END namespace SetupApiWrapper
