/*
 * Holds one whole-number row for InputBox. Only IntValue is supported, shown as a NumericUpDown
 * spanning the full long range. StringValue and BoolValue throw NotSupportedException on any
 * access.
 */
using System;

namespace Fenvato.PopUpWindows
{
    public sealed class IntegerInputBoxData: InputBoxData
    {
        public override long IntValue { get; protected internal set; }

        public override string StringValue
        {
            get => throw new NotSupportedException("Use IntValue when read IntegerInputBoxData");
            protected internal set => throw new NotSupportedException("Use IntValue when set IntegerInputBoxData");
        }

        public override bool BoolValue
        {
            get => throw new NotSupportedException("Use IntValue when read IntegerInputBoxData");
            protected internal set => throw new NotSupportedException("Use IntValue when set IntegerInputBoxData");
        }

        /// <summary>
        /// defaultValue is where the spinner starts, and it remains the value if the dialog is
        /// cancelled.
        /// </summary>
        public IntegerInputBoxData(string title, long defaultValue = 0)
        {
            Title = title;
            IntValue = defaultValue;
        }
    }
}
