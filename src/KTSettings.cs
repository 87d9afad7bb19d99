/// <summary>
/// Process-wide static settings: an app key and secret, plus a screen orientation mode.
/// </summary>
public class KTSettings
{
    public enum KTScreenOrientation
    {
        Auto,
        /// <summary>
        /// 只支持竖屏
        /// </summary>
        Portrait,
        /// <summary>
        /// 只支持横屏
        /// </summary>
        Landscape
    }
    public static string AppKey = "YOUR_APP_KEY";
    public static string AppSecret = "YOUR_APP_SECRET";
    /// <summary>
    /// Defaults to Auto, the enum's zero value, until assigned.
    /// </summary>
    public static KTScreenOrientation ScreenOrientation;
}
