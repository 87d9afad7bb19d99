namespace Facebook.Unity
{
    /// <summary>
    /// Represents a callback for when the SDK is done initializing.
    /// </summary>
    public delegate void InitDelegate();
}
