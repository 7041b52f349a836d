// Stand-in for the scan platform's results API wrapper (com.lanbenia.apiwrapper.ResultsAPIWrapper):
// app builds and detailed reports come from PlatformData/AppBuilds.xml and
// PlatformData/DetailedReport_<buildId>.xml in the current working folder.
namespace com.lanbenia.apiwrapper
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Xml.Linq;

    /// <summary>
    /// Results API: the account's application builds and a build's detailed report.
    /// </summary>
    public class ResultsAPIWrapper : ApiWrapperBase
    {
        /// <summary>
        /// Returns the application builds document of the account the credentials belong to.
        /// </summary>
        /// <returns>The &lt;applicationbuilds&gt; XML</returns>
        public string GetAppBuilds()
        {
            return LoadAppBuilds(this.Authenticate()).ToString();
        }

        /// <summary>
        /// Returns the detailed report of one of the account's builds.
        /// </summary>
        /// <param name="buildId">The build id</param>
        /// <returns>The &lt;detailedreport&gt; XML</returns>
        public string DetailedReport(string buildId)
        {
            string accountId = this.Authenticate();
            XElement appBuilds = LoadAppBuilds(accountId);
            bool isKnown = appBuilds.Descendants(appBuilds.Name.Namespace + "build")
                .Any(build => (string)build.Attribute("build_id") == buildId);
            if (buildId == null || !isKnown)
            {
                // Inner exception set, so callers don't take an unknown build for an unauthorized call.
                string message = "No build " + buildId + " in the account's application builds.";
                throw new WebException(message, new ArgumentException(message, "buildId"));
            }

            string fileName = "DetailedReport_" + buildId + ".xml";
            XElement report = LoadData(fileName).Root;
            if (report.Name.LocalName != "detailedreport" || (string)report.Attribute("build_id") != buildId)
            {
                throw DataError(fileName, new System.IO.InvalidDataException("Expected <detailedreport build_id=\"" + buildId + "\">."));
            }

            report.SetAttributeValue("account_id", accountId);
            return report.ToString();
        }
    }
}
