using System;

namespace Fenvato.PopUpWindows
{
    public sealed class TextInputBoxData : InputBoxData
    {
        public override string StringValue { get; protected internal set; }

        public override long IntValue
        {
            get => throw new NotSupportedException("Use StringValue when read TextInputBoxData");
            protected internal set => throw new NotSupportedException("Use StringValue when set TextInputBoxData");
        }

        public override bool BoolValue
        {
            get => throw new NotSupportedException("Use StringValue when read TextInputBoxData");
            protected internal set => throw new NotSupportedException("Use StringValue when set TextInputBoxData");
        }

        public TextInputBoxData(string name, string defaultValue = "")
        {
            Title = name;
            StringValue = defaultValue;
        }
    }
}
