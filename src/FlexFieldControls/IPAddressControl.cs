using System.Windows.Forms;
using FlexFieldControlLib;

namespace FlexFieldControls
{
    internal class IPAddressControl : FlexFieldControl
    {
        /// <summary>
        /// Creates a flex control to accept an IPv4 address string of format ###.###.###.###
        /// </summary>
        public IPAddressControl()
        {
            FieldCount = 4;
            SetMaxLength(3);
            SetSeparatorText(".");
            SetSeparatorText(0, string.Empty); // no leading separator
            SetSeparatorText(FieldCount, string.Empty); // no trailing separator
            SetValueFormat(ValueFormat.Decimal);
            SetLeadingZeros(false);
            SetCasing(CharacterCasing.Upper);
            SetRange(0, 255);

            /* The control will grant focus to the next available field when
             * a cedeFocusKey is pressed.
            */
            var kE = new KeyEventArgs(Keys.OemPeriod); // OemPeriod is same as '.' for US keyboards
            AddCedeFocusKey(kE);

            // The numeric keypad's decimal key also advances, so either period key works as a
            // separator.
            kE = new KeyEventArgs(Keys.Decimal);
            AddCedeFocusKey(kE);

            Size = MinimumSize; // overrides internal default
        }
    }
}
