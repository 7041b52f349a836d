// Stand-in for the scan platform library's HTTP request handler (com.lanbenia.http.WebRequestHandlerImpl):
// only the user-agent hook that the project overrides. No request is ever sent.
namespace com.lanbenia.http
{
    /// <summary>
    /// Base HTTP request handler of the platform API wrappers.
    /// </summary>
    public class WebRequestHandlerImpl
    {
        /// <summary>
        /// Gets the default user agent header value: this library's name and version.
        /// </summary>
        /// <returns>The user agent header value</returns>
        public virtual string GetDefaultUserAgentHeaderValue()
        {
            System.Reflection.AssemblyName name = typeof(WebRequestHandlerImpl).Assembly.GetName();
            return name.Name + "/" + name.Version;
        }
    }
}
