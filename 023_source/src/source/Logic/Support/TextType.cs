namespace Add.ImageTransferCli.Logic
{
    /// <summary>
    /// Indicates the type of the text in the RichTextBox.
    /// </summary>
    public enum TextType : byte
    {
        /// <summary>
        /// Indicates an information text.
        /// </summary>
        Info,

        /// <summary>
        /// Indicates a warning text.
        /// </summary>
        Warning,

        /// <summary>
        /// Indicates an error text.
        /// </summary>
        Error
    }
}
