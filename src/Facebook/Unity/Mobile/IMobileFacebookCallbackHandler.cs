namespace Facebook.Unity.Mobile
{
    /// <summary>
    /// Internal callback handler to pass results to callbacks of public methods.
    /// </summary>
    internal interface IMobileFacebookCallbackHandler : IFacebookCallbackHandler
    {
        /// <summary>
        /// These are mobile-only callbacks added to the shared handler. Each one takes the raw
        /// string message.
        /// </summary>
        void OnAppInviteComplete(string message);

        void OnFetchDeferredAppLinkComplete(string message);

        void OnRefreshCurrentAccessTokenComplete(string message);
    }
}
