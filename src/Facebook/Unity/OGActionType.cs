namespace Facebook.Unity
{
    /// <summary>
    /// OpenGraph Action types.
    /// </summary>
    public enum OGActionType
    {
        /// <summary>
        /// SEND is 0, so it is the default action type.
        /// </summary>
        SEND,
        ASKFOR,
        TURN
    }
}
