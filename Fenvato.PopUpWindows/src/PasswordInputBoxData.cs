/*
 * Holds one masked text row for InputBox. Only StringValue is supported, shown in a TextBox with
 * '*' as the password character; IntValue and BoolValue throw NotSupportedException.
 */
using System;

namespace Fenvato.PopUpWindows
{
    public sealed class PasswordInputBoxData : InputBoxData
    {
        public override string StringValue { get; protected internal set; }

        public override long IntValue
        {
            get => throw new NotSupportedException("Use StringValue when read PasswordInputBoxData");
            protected internal set => throw new NotSupportedException("Use StringValue when set PasswordInputBoxData");
        }

        public override bool BoolValue
        {
            get => throw new NotSupportedException("Use StringValue when read PasswordInputBoxData");
            protected internal set => throw new NotSupportedException("Use StringValue when set PasswordInputBoxData");
        }

        public PasswordInputBoxData(string title)
        {
            Title = title;
            // Always starts empty, because no default can be passed, so a cancelled dialog leaves
            // an empty string.
            StringValue = string.Empty;
        }
    }
}
