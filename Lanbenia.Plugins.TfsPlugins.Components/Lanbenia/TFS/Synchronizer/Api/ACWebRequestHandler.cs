namespace Lanbenia.TFS.Synchronizer.Api 
{
    using com.lanbenia.http;

    /// <summary>
    /// Custom web request handler to alter HTTP client user-agent header
    /// </summary>
    internal sealed class ACWebRequestHandler : WebRequestHandlerImpl
    {
        /// <summary>
        /// The user agent header string
        /// </summary>
        private const string USER_AGENT = "LanbeniaTFSSynchronizer";

        /// <summary>
        /// Gets the default user agent header value
        /// </summary>
        /// <returns>Returns the default user agent header value</returns>
        public override string GetDefaultUserAgentHeaderValue() 
        {
            // Every request made through this handler sends this fixed value as its default
            // user-agent, in place of the base handler's default.
            return USER_AGENT;
        }
    }
}
