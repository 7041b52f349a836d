// Stand-in for the scan platform's upload API wrapper (com.lanbenia.apiwrapper.UploadAPIWrapper):
// the application list is built from PlatformData/AppBuilds.xml in the current working folder.
namespace com.lanbenia.apiwrapper
{
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Upload API: the account's application list.
    /// </summary>
    public class UploadAPIWrapper : ApiWrapperBase
    {
        /// <summary>
        /// Namespace of the application list document.
        /// </summary>
        private static readonly XNamespace AppListNamespace = "urn:platform-standin:applist";

        /// <summary>
        /// Returns the list of the account's applications.
        /// </summary>
        /// <returns>The &lt;applist&gt; XML</returns>
        public string GetAppList()
        {
            string accountId = this.Authenticate();
            XElement appBuilds = LoadAppBuilds(accountId);
            var appList = new XElement(
                AppListNamespace + "applist",
                new XAttribute("account_id", accountId),
                appBuilds.Elements(appBuilds.Name.Namespace + "application").Select(app => new XElement(
                    AppListNamespace + "app",
                    new XAttribute("app_id", (string)app.Attribute("app_id") ?? string.Empty),
                    new XAttribute("app_name", (string)app.Attribute("app_name") ?? string.Empty))));
            return appList.ToString();
        }
    }
}
