namespace Facebook.Unity
{
    /// <summary>
    /// Modes for Share Dialog.
    /// </summary>
    public enum ShareDialogMode
    {
        /// <summary>
        /// Use the default (automatic) method to determine the best way to show a share dialog.
        /// </summary>
        AUTOMATIC,

        /// <summary>
        /// Use the native Facebook application to share the message.
        /// </summary>
        NATIVE,

        /// <summary>
        /// Use the web share dialog to share the message.
        /// </summary>
        WEB,

        /// <summary>
        /// Use the old-style feed share dialog to share the message.
        /// </summary>
        FEED,
    }
}
