// Stands in for the third-party FlexFieldControlLib's FlexFieldControl and ValueFormat: only the
// members that src/FlexFieldControls (IPAddressControl, MACAddressControl) and the pages use.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace FlexFieldControlLib
{
    public enum ValueFormat
    {
        Decimal,
        Hexadecimal
    }

    /// <summary>
    /// A row of text fields with a separator before each field (separator 0 leads, separator
    /// FieldCount trails). Text is the fields joined with their separators.
    /// </summary>
    public class FlexFieldControl : UserControl
    {
        private readonly List<TextBox> fields = new List<TextBox>();
        private readonly List<string> separators = new List<string> { string.Empty };
        private readonly List<Rectangle> separatorBounds = new List<Rectangle>();
        private readonly List<Keys> cedeFocusKeys = new List<Keys>();
        private int maxLength = 3;
        private ValueFormat valueFormat = ValueFormat.Decimal;
        private bool leadingZeros;
        private CharacterCasing casing = CharacterCasing.Normal;
        private int rangeLow = 0;
        private int rangeHigh = 255;
        private bool allowInternalTab = true;
        private bool autoHeight = true;
        private bool readOnly;

        public FlexFieldControl()
        {
            BackColor = SystemColors.Window;
            FieldCount = 3;
            Size = MinimumSize;
        }

        public int FieldCount
        {
            get { return fields.Count; }
            set
            {
                while (fields.Count > Math.Max(value, 1))
                {
                    Controls.Remove(fields[fields.Count - 1]);
                    fields.RemoveAt(fields.Count - 1);
                    separators.RemoveAt(separators.Count - 1);
                }
                while (fields.Count < value)
                {
                    TextBox field = new TextBox();
                    field.BorderStyle = BorderStyle.None;
                    field.TextAlign = HorizontalAlignment.Center;
                    field.KeyDown += Field_KeyDown;
                    field.KeyPress += Field_KeyPress;
                    field.TextChanged += Field_TextChanged;
                    field.Leave += Field_Leave;
                    Controls.Add(field);
                    fields.Add(field);
                    separators.Add(string.Empty);
                }
                ApplySettings();
            }
        }

        public bool AllowInternalTab
        {
            get { return allowInternalTab; }
            set { allowInternalTab = value; ApplySettings(); }
        }

        public bool AutoHeight
        {
            get { return autoHeight; }
            set { autoHeight = value; Arrange(); }
        }

        public new BorderStyle BorderStyle
        {
            get { return base.BorderStyle; }
            set { base.BorderStyle = value; Arrange(); }
        }

        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; ApplySettings(); }
        }

        /// <summary>
        /// The size that just holds every field and separator inside the border.
        /// </summary>
        public override Size MinimumSize
        {
            get
            {
                int width = Width - ClientSize.Width + fields.Sum(field => field.Width) + separators.Sum(SeparatorWidth);
                return new Size(width, fields[0].Height + 4 + Height - ClientSize.Height);
            }
        }

        public override string Text
        {
            get
            {
                StringBuilder text = new StringBuilder(separators[0]);
                for (int i = 0; i < fields.Count; i++)
                {
                    text.Append(fields[i].Text).Append(separators[i + 1]);
                }
                return text.ToString();
            }
            set
            {
                string rest = value ?? string.Empty;
                for (int i = 0; i < fields.Count; i++)
                {
                    if (separators[i].Length > 0 && rest.StartsWith(separators[i], StringComparison.Ordinal))
                    {
                        rest = rest.Substring(separators[i].Length);
                    }
                    string after = separators[i + 1];
                    int end = after.Length > 0 ? rest.IndexOf(after, StringComparison.Ordinal) : Math.Min(maxLength, rest.Length);
                    if (end < 0)
                    {
                        end = rest.Length;
                    }
                    fields[i].Text = FormatValue(rest.Substring(0, end));
                    rest = rest.Substring(end);
                }
            }
        }

        public void SetMaxLength(int length)
        {
            maxLength = length;
            ApplySettings();
        }

        public void SetSeparatorText(string text)
        {
            for (int i = 0; i < separators.Count; i++)
            {
                separators[i] = text;
            }
            ApplySettings();
        }

        public void SetSeparatorText(int index, string text)
        {
            separators[index] = text;
            ApplySettings();
        }

        public void SetValueFormat(ValueFormat format)
        {
            valueFormat = format;
            ApplySettings();
        }

        public void SetLeadingZeros(bool leadingZeros)
        {
            this.leadingZeros = leadingZeros;
            ApplySettings();
        }

        public void SetCasing(CharacterCasing casing)
        {
            this.casing = casing;
            ApplySettings();
        }

        public void SetRange(int low, int high)
        {
            rangeLow = low;
            rangeHigh = high;
            ApplySettings();
        }

        /// <summary>
        /// Pressing this key in a field moves the focus to the next field.
        /// </summary>
        public void AddCedeFocusKey(KeyEventArgs key)
        {
            cedeFocusKeys.Add(key.KeyData);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Arrange();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Color color = Enabled ? ForeColor : SystemColors.GrayText;
            for (int i = 0; i < separators.Count && i < separatorBounds.Count; i++)
            {
                TextRenderer.DrawText(e.Graphics, separators[i], Font, separatorBounds[i], color, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }

        private int SeparatorWidth(string separator)
        {
            return separator.Length == 0 ? 0 : TextRenderer.MeasureText(separator, Font).Width;
        }

        private void ApplySettings()
        {
            string widest = new string(valueFormat == ValueFormat.Hexadecimal ? 'D' : '0', maxLength);
            int fieldWidth = TextRenderer.MeasureText(widest, Font).Width + 2;
            for (int i = 0; i < fields.Count; i++)
            {
                fields[i].Font = Font;
                fields[i].MaxLength = maxLength;
                fields[i].CharacterCasing = casing;
                fields[i].ReadOnly = readOnly;
                fields[i].TabStop = allowInternalTab || i == 0;
                fields[i].Width = fieldWidth;
                fields[i].Text = FormatValue(fields[i].Text);
            }
            Arrange();
        }

        /// <summary>
        /// Places the separators and fields left to right, centred in height, and grows the
        /// control to its minimum size (and fits its height to the fields with AutoHeight).
        /// </summary>
        private void Arrange()
        {
            Size minimum = MinimumSize;
            if (Width < minimum.Width || Height < minimum.Height || (autoHeight && Height != minimum.Height))
            {
                Size = new Size(Math.Max(Width, minimum.Width), autoHeight ? minimum.Height : Math.Max(Height, minimum.Height));
            }
            int top = (ClientSize.Height - fields[0].Height) / 2;
            int left = 0;
            separatorBounds.Clear();
            for (int i = 0; i < separators.Count; i++)
            {
                separatorBounds.Add(new Rectangle(left, 0, SeparatorWidth(separators[i]), ClientSize.Height));
                left += separatorBounds[i].Width;
                if (i < fields.Count)
                {
                    fields[i].Location = new Point(left, top);
                    left += fields[i].Width;
                }
            }
            Invalidate();
        }

        private bool IsDigit(char c)
        {
            return valueFormat == ValueFormat.Hexadecimal ? Uri.IsHexDigit(c) : c >= '0' && c <= '9';
        }

        /// <summary>
        /// Keeps the field's digits, up to the max length, clamps them into the range and pads
        /// them with leading zeros when asked. An empty field stays empty.
        /// </summary>
        private string FormatValue(string text)
        {
            StringBuilder digits = new StringBuilder();
            foreach (char c in text)
            {
                if (IsDigit(c) && digits.Length < maxLength)
                {
                    digits.Append(c);
                }
            }
            if (digits.Length == 0)
            {
                return string.Empty;
            }
            bool hex = valueFormat == ValueFormat.Hexadecimal;
            long value = long.Parse(digits.ToString(), hex ? NumberStyles.AllowHexSpecifier : NumberStyles.None, CultureInfo.InvariantCulture);
            value = Math.Min(Math.Max(value, rangeLow), rangeHigh);
            string result = value.ToString(hex ? "X" : "D", CultureInfo.InvariantCulture);
            if (leadingZeros)
            {
                result = result.PadLeft(maxLength, '0');
            }
            return casing == CharacterCasing.Lower ? result.ToLowerInvariant() : result;
        }

        private void CedeFocus(TextBox field)
        {
            int next = fields.IndexOf(field) + 1;
            if (next < fields.Count)
            {
                fields[next].Focus();
                fields[next].SelectAll();
            }
        }

        private void Field_KeyDown(object sender, KeyEventArgs e)
        {
            // In a field still empty (as after a full field moved on) the key is only swallowed,
            // so typing the separator after a full field does not skip one.
            if (cedeFocusKeys.Contains(e.KeyData))
            {
                e.SuppressKeyPress = true;
                if (((TextBox)sender).Text.Length > 0)
                {
                    CedeFocus((TextBox)sender);
                }
            }
        }

        private void Field_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits of the value format and control keys such as Backspace get through.
            if (!char.IsControl(e.KeyChar) && !IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void Field_TextChanged(object sender, EventArgs e)
        {
            TextBox field = (TextBox)sender;
            if (field.Focused && field.Text.Length == maxLength && field.SelectionStart == maxLength)
            {
                CedeFocus(field);
            }
            OnTextChanged(EventArgs.Empty);
        }

        private void Field_Leave(object sender, EventArgs e)
        {
            ((TextBox)sender).Text = FormatValue(((TextBox)sender).Text);
        }
    }
}
