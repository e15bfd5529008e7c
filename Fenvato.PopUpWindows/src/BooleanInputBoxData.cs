/*
 * Holds one yes/no row for InputBox. The value lives only in BoolValue, which the dialog shows as
 * a checkbox and writes back on OK. StringValue and IntValue throw NotSupportedException on any
 * read or write.
 */
using System;

namespace Fenvato.PopUpWindows
{
    public sealed class BooleanInputBoxData : InputBoxData
    {
        public override bool BoolValue { get; protected internal set; }

        public override string StringValue
        {
            get => throw new NotSupportedException("Use BoolValue when read BooleanInputBoxData");
            protected internal set => throw new NotSupportedException("Use BoolValue when set BooleanInputBoxData");
        }

        public override long IntValue
        {
            get => throw new NotSupportedException("Use BoolValue when read BooleanInputBoxData");
            protected internal set => throw new NotSupportedException("Use BoolValue when set BooleanInputBoxData");
        }

        /// <summary>
        /// The title becomes the checkbox text. defaultValue stays in place if the dialog is
        /// cancelled.
        /// </summary>
        public BooleanInputBoxData(string title, bool defaultValue = false)
        {
            Title = title;
            BoolValue = defaultValue;
        }
    }
}
