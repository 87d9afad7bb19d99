namespace Facebook.Unity
{
    /// <summary>
    /// Represents a callback for when the device is paused or resumed.
    /// </summary>
    public delegate void HideUnityDelegate(bool isUnityShown);
}
