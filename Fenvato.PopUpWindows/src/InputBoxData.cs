/*
 * Base for one InputBox row. Title names the row, and subclasses throw for value kinds they do not
 * hold.
 */
namespace Fenvato.PopUpWindows
{
    public abstract class InputBoxData
    {
        public abstract string StringValue { get; protected internal set; }
        public abstract long IntValue { get; protected internal set; }
        public abstract bool BoolValue { get; protected internal set; }
        public string Title { get; protected set; }

        protected InputBoxData() { }
    }
}
