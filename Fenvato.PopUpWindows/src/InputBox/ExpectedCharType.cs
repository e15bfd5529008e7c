namespace Fenvato.PopUpWindows.CharInputBox
{
    /// <summary>
    /// Kind of the single char that CharInputBoxInternal accepts
    /// </summary>
    public enum ExpectedCharType
    {
        /// <summary>
        /// This is the only kind. CharInputBoxInternal.Fits rejects every other value.
        /// </summary>
        Number
    }
}
