using System.Windows.Forms;
using FlexFieldControlLib;

namespace FlexFieldControls
{
	internal class MACAddressControl : FlexFieldControl
	{
		/// <summary>
		/// Creates a flex control to accept a partial MAC address string of format ##:##:##
		/// </summary>
		public MACAddressControl()
		{
			// Three two-digit hex fields, e.g. "0A:1B:FF", cover only half of a six-byte hardware
			// address.
			FieldCount = 3;
			SetMaxLength(2);
			SetSeparatorText(":");
			SetSeparatorText(0, string.Empty); // no leading separator
			SetSeparatorText(FieldCount, string.Empty); // no trailing separator
			SetValueFormat(ValueFormat.Hexadecimal);
			SetLeadingZeros(true);
			SetCasing(CharacterCasing.Upper);
			SetRange(0, 255);

			// Hexadecimal fields will automatically be set to accept letters A-F, 
			// so separator chars must be added as keys to override this behavior.
			// The control will also grant focus to the next available field when the
			// cedeFocusKeys are pressed.
			var kE = new KeyEventArgs(Keys.OemSemicolon);

			// Pressing ';' (the unshifted ':' key) moves to the next field, as typing the
			// separator would.
			AddCedeFocusKey(kE);

			Size = MinimumSize; // overrides internal default
		}
	}
}
