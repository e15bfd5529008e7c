/*
 * Holds one choice row for InputBox. StringValue is the chosen entry of Variants, shown as a
 * drop-down list, and IntValue is derived from it as a position in Variants. A default that is
 * missing from Variants makes the dialog preselect the first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenvato.PopUpWindows
{
    public sealed class ListInputBoxData : InputBoxData
    {
        public override string StringValue { get; protected internal set; }

        public override long IntValue
        {
            // Index of StringValue in Variants, or -1 when it is absent: with Variants
            // {"a","b","c"} and StringValue "b" it is 1. Setting a value outside the array throws
            // IndexOutOfRangeException.
            get => Array.IndexOf(Variants, StringValue);
            protected internal set => StringValue = Variants[value];
        }

        public override bool BoolValue
        {
            get => throw new NotSupportedException("Use StringValue (or IntValue) when read ListBoxInputData");
            protected internal set => throw new NotSupportedException("Use StringValue (or IntValue) when set ListBoxInputData");
        }

        internal string[] Variants { get; set; }

        public ListInputBoxData(string title, string[] variants, string defaultValue = "")
        {
            Title = title;
            StringValue = defaultValue;
            Variants = variants;
        }
        public ListInputBoxData(string title, IEnumerable<string> variants, string defaultValue = "")
        {
            Title = title;
            StringValue = defaultValue;
            // Copies the sequence into an array once, so later changes to the source are not seen.
            Variants = variants.ToArray();
        }
    }
}
