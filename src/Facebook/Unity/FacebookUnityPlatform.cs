namespace Facebook.Unity
{
    /// <summary>
    /// Results from checking which platform the current Unity environment is running on.
    /// </summary>
    public enum FacebookUnityPlatform
    {
        /// <summary>
        /// Unknown is 0, so an unchecked value reads as Unknown.
        /// </summary>
        Unknown = 0,
        Android = 1,
        IOS = 2,
        WebGL = 3,
        WebPlayer = 4,
    }
}
