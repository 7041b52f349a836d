namespace Lanbenia.Plugins.TfsPlugins.Components {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Xml;
    using System.Xml.XPath;
    using Common;
    using Components.Data;
    using com.lanbenia.apiwrapper;
    using Xml;

    /// <summary>
    /// Wrapper class for Lanbenia Api service
    /// </summary>
    public class LanbeniaApiWrapper {
        #region Fields (3) 

        /// <summary>
        /// Instance of <c>Logger</c>class that will be used for logging purpose
        /// </summary>
        private static readonly Logger Logger = new Logger(typeof(LanbeniaApiWrapper));

        /// <summary>
        /// Client for the results service, which supplies the application-builds XML and the
        /// detailed report XML; the constructor and every Setup method configure it together with
        /// uploadApiWrapper.
        /// </summary>
        private readonly ResultsAPIWrapper resultsApiWrapper;
        /// <summary>
        /// Client for the upload service; in this class its application list is used only by
        /// ValidatePlatformConnection to test whether the platform answers with these settings.
        /// </summary>
        private readonly UploadAPIWrapper uploadApiWrapper;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the <c>LanbeniaApiWrapper</c> class
        /// </summary>
        /// <param name="userName">User name for authentication purpose</param>
        /// <param name="password">Password corresponding to <c>userName</c> for authentication purpose</param>
        /// <param name="isApiCredential">bool true/false</param>
        public LanbeniaApiWrapper(string userName, string password, bool isApiCredential) {
            this.resultsApiWrapper = new ResultsAPIWrapper();
            this.uploadApiWrapper = new UploadAPIWrapper();
            // isApiCredential picks the credential style for both clients: SetUpApiCredentials
            // when true, SetUpCredentials otherwise. The same user name and password always go to
            // both clients, so results and upload requests authenticate alike.
            if (isApiCredential) {
                this.resultsApiWrapper.SetUpApiCredentials(userName, password);
                this.uploadApiWrapper.SetUpApiCredentials(userName, password);
            }
            else {
                this.resultsApiWrapper.SetUpCredentials(userName, password);
                this.uploadApiWrapper.SetUpCredentials(userName, password);
            }
        }

        #endregion Constructors 

        #region Methods (24) 

        // Public Methods (7) 

        /// <summary>
        /// Reads the detail report stored in the given file.
        /// </summary>
        /// <param name="fileName">File name where detailed report is stored</param>
        /// <returns><c>DetailedReport</c>having details of the report</returns>
        public static DetailedReport RetrieveDetailReport(string fileName) {
            // Returned even when parsing fails: on an XmlException, or when no report node or
            // field map is found, the caller gets an empty DetailedReport rather than null.
            var detailedReport = new DetailedReport();
            try {
                var xmlNavigable = FileUtility.ReadXmlToFile(fileName);
                // The navigable returned by FileUtility must wrap an XmlDocument; any other
                // underlying object makes this cast throw InvalidCastException, which is not
                // caught here.
                var report = (XmlDocument)xmlNavigable.CreateNavigator().UnderlyingObject;
                // XmlManager is configured with the whole file, and the report node and its field
                // map are read right after, because the collection helpers below reconfigure
                // XmlManager with the report element's own XML.
                XmlManager.ConfigureXmlManager(report, Constants.DomainPrefix);
                IXPathNavigable reportNavigator = XmlManager.DetailReport;
                IDictionary<string, string> reportFields = XmlManager.DetailReportFields;
                if (reportNavigator != null) {
                    var navigator = reportNavigator.CreateNavigator();
                    if (navigator != null) {
                        // The report node is taken as an XmlElement so the same element can be
                        // passed to PopulateData and to each collection helper.
                        var reportNode = (XmlElement)navigator.UnderlyingObject;
                        if (reportNode != null && (reportFields != null)) {
                            // Scalar report properties are filled first from the report element's
                            // attributes or child elements; the analyses, flaws and severity
                            // categories are then built from the same element, each helper
                            // re-parsing its OuterXml.
                            PopulateData(typeof(DetailedReport), reportNode, detailedReport, reportFields);
                            Collection<Analysis> analysisCollection = RetrieveAnalyses(reportNode);
                            Collection<Flaw> flawCollection = RetrieveFlaws(reportNode);
                            Collection<SeverityCategory> categoryCollection = RetrieveSeverityCategories(reportNode);
                            detailedReport.SetAnalyses(analysisCollection);
                            detailedReport.SetFlaws(flawCollection);
                            detailedReport.SetSeverityCategories(categoryCollection);
                        }
                    }
                }
            }
            catch (XmlException ex) {
                // Only XML errors are handled here; they are logged with the stack trace and the
                // report built so far is returned.
                Logger.Error(Resource.ErrorDetailsMessge + ex.Message);
                Logger.Error(ex.StackTrace);
            }
            return detailedReport;
        }

        /// <summary>
        /// Retrieves the detail report for the concerned build id from the Lanbenia platform.
        /// </summary>
        /// <param name="buildId">Application build id</param>
        /// <returns>Report XML as a <c>string</c></returns>
        public string RetrieveDetailedReport(string buildId) {
            // The empty string is the result both for a null buildId, which skips the request, and
            // for a logged web or unsupported-request failure, so callers cannot tell these cases
            // apart from the return value.
            string reportXml = string.Empty;
            try {
                if (buildId != null) {
                    reportXml = this.resultsApiWrapper.DetailedReport(buildId);
                }
            }
            catch (WebException webEx) {
                Logger.Error(Resource.ErrorDetailsMessge + webEx.Message);
            }
            catch (NotSupportedException notSupported) {
                Logger.Error(Resource.ErrorDetailsMessge + notSupported.Message);
            }
            return reportXml;
        }

        /// <summary>
        /// Retrieves the latest applications from the Lanbenia platform having 
        /// custom field association.
        /// </summary>
        /// <returns>A collection of <c>Application</c> having all the applications</returns>
        public Collection<Data.Application> RetrieveLatestApplications() {
            // Only applications with at least two custom fields that have both a non-empty name
            // and a non-empty value are returned; the rest of the response is dropped.
            var applications = new Collection<Data.Application>();
            int fieldsCount = 0;
            try {
                Logger.Info(Resource.MethodInitiationMessage);

                string appXml = RetrieveApplications();
                Logger.Info(Resource.ResultsRetrievedMessage);
                // XmlManager is configured with the whole application-builds response, and the
                // application node list and field map are taken into locals before the loop, since
                // RetrieveCustomFields and RetrieveBuilds reconfigure XmlManager with each node's
                // XML.
                XmlManager.ConfigureXmlManager(appXml, Constants.DomainPrefix);
                XmlNodeList appNodes = XmlManager.Applications;
                IDictionary<string, string> reportFields = XmlManager.ApplicationFields;
                if (null != appNodes && null != reportFields) {
                    foreach (XmlElement node in appNodes) {
                        fieldsCount = 0;
                        Collection<CustomField> fields = RetrieveCustomFields(node);
                        // Counts usable custom fields. Example: fields Team=A, Area=B, Owner=""
                        // count 2 and the application is kept; Team=A, Area="" count 1 and the
                        // check below skips it. The collection later stored on the application
                        // still holds every field, empty ones included.
                        foreach (CustomField field in fields.Where(field => !string.IsNullOrEmpty(field.Name) && !string.IsNullOrEmpty(field.Value))) {
                            fieldsCount++;
                        }
                        if (fieldsCount <= 1) continue;
                        var application = new Data.Application();
                        // Application properties and builds are parsed only after the field check
                        // passes, so skipped nodes cost no reflection or build parsing; builds and
                        // their analysis units come from this node's XML alone.
                        PopulateData(typeof(Data.Application), node, application, reportFields);
                        Collection<Build> builds = RetrieveBuilds(node);
                        application.SetBuilds(builds);
                        application.SetCustomFields(fields);
                        applications.Add(application);
                        fieldsCount = 0;
                    }
                }

                Logger.Info(Resource.ApplicationCreatedMessage);
            }
            catch (WebException webEx) {
                // Unlike the methods that return defaults, this one logs and rethrows web and
                // unsupported-request failures as PlatformException carrying only the message.
                // RetrieveApplications already converts its own such failures to PlatformException
                // before they reach this point.
                Logger.Error(Resource.ErrorDetailsMessge + webEx.Message);
                throw new PlatformException(webEx.Message);
            }
            catch (NotSupportedException notSupported) {
                Logger.Error(Resource.ErrorDetailsMessge + notSupported.Message);
                throw new PlatformException(notSupported.Message);
            }
            return applications;
        }

        /// <summary>
        /// Retrieves the category names from the given staticscan report xml
        /// </summary>
        /// <param name="fileName">A file that has the category node with ids and name</param>
        /// <returns>A dictionary mapping category ids to names</returns>
        public static Dictionary<int, string> RetrieveCategoryNames(string fileName) {
            // Keys are category ids parsed with the invariant culture; when an id occurs more than
            // once, the first name is kept. Example: id 3 named A followed by id 3 named B yields
            // a single entry, 3 → A.
            var categoryNames = new Dictionary<int, string>();
            try {
                var xmlNavigable = FileUtility.ReadXmlToFile(fileName);
                var report = (XmlDocument)xmlNavigable.CreateNavigator().UnderlyingObject;
                XmlManager.ConfigureXmlManager(report, Constants.DomainPrefix);

                XmlNodeList categoryNodes = XmlManager.CategoryNames;
                foreach (XmlElement categoryNode in categoryNodes) {
                    XmlNode attribute = categoryNode.Attributes.GetNamedItem(Constants.CategoryIdAttributeName);
                    // TryGetValue serves only as a presence test; the id text is parsed again for
                    // the Add.
                    if (!categoryNames.TryGetValue(int.Parse(attribute.Value, CultureInfo.InvariantCulture), out string name)) {
                        XmlNode nameAttribute = categoryNode.Attributes.GetNamedItem(Constants.CategoryNameAttributeName);
                        categoryNames.Add(int.Parse(attribute.Value, CultureInfo.InvariantCulture), nameAttribute.Value);
                    }
                }
            }
            catch (ArgumentNullException ex) {
                // Only ArgumentNullException is handled, returning the dictionary as filled so
                // far; a non-numeric id makes int.Parse throw FormatException, which propagates to
                // the caller.
                Logger.Error(ex.Message);
            }
            return categoryNames;
        }

        /// <summary>
        /// Retrieves all the applications that the credential has access to
        /// </summary>
        /// <returns>A list that contains all the applications and the account Id for the given credentials</returns>
        public AppBuilds RetrieveAppBuilds() {
            var appBuilds = new AppBuilds();
            try {
                // The applications and the account id come from two separate calls to
                // RetrieveApplications, so the application-builds XML is requested twice.
                Collection<Data.Application> applications = this.RetrieveLatestApplications();
                appBuilds.SetApplications(applications);
                string accountId = this.RetrieveAccountId();
                // The account id text is parsed with the invariant culture; a non-numeric or empty
                // id makes int.Parse throw FormatException, which these handlers do not catch.
                appBuilds.AccountId = int.Parse(accountId, CultureInfo.InvariantCulture);
            }
            catch (WebException webEx) {
                Logger.Error(Resource.ErrorDetailsMessge + webEx.Message);
            }
            catch (NotSupportedException notSupported) {
                Logger.Error(Resource.ErrorDetailsMessge + notSupported.Message);
            }
            return appBuilds;
        }

        /// <summary>
        /// Retrieves the account id of the configured credentials
        /// </summary>
        /// <returns>The account id</returns>
        public string RetrieveAccountId() {
            string accountId = string.Empty;
            try {
                // Uses the same application-builds response as RetrieveLatestApplications, issued
                // as its own request; the account id is read from XmlManager once it is configured
                // with that response.
                string appBuildsXml = this.RetrieveApplications();
                XmlManager.ConfigureXmlManager(appBuildsXml, Constants.DomainPrefix);
                accountId = XmlManager.AccountId;
            }
            catch (WebException webEx) {
                Logger.Error(Resource.ErrorDetailsMessge + webEx.Message);
            }
            catch (NotSupportedException notSupported) {
                Logger.Error(Resource.ErrorDetailsMessge + notSupported.Message);
            }
            return accountId;
        }

        /// <summary>
        /// Validates connection with Lanbenia platform using configured credentials.
        /// </summary>
        public KeyValuePair<string, bool> ValidatePlatformConnection() {
            // The pair holds a message and a success flag; the default, an empty message with
            // false, is returned unchanged when uploadApiWrapper is null.
            var responseMessage = new KeyValuePair<string, bool>(string.Empty, false);
            try {
                if (this.uploadApiWrapper != null) {
                    string appListXml = this.uploadApiWrapper.GetAppList();
                    // Any non-empty application list counts as a successful connection; an empty
                    // or null response is reported as service unavailable with a false flag.
                    responseMessage = !string.IsNullOrEmpty(appListXml)
                                          ? new KeyValuePair<string, bool>(Resource.PlatformConnectionSuccessfullMessage, true)
                                          : new KeyValuePair<string, bool>(Resource.PlatformServiceUnavailableMessage, false);
                }
            }
            catch (WebException webException) {
                // A WebException carrying an inner exception reports the inner exception's
                // message; one without an inner exception is reported with the unauthorized
                // message. Both set the flag to false.
                responseMessage = (webException.InnerException != null)
                                      ? new KeyValuePair<string, bool>(webException.InnerException.Message, false)
                                      : new KeyValuePair<string, bool>(Resource.PlatformUnauthorizedMessage, false);
            }
            catch (NotSupportedException) {
                responseMessage = new KeyValuePair<string, bool>(Resource.PlatformRequestNotSupportedMessage, false);
            }
            return responseMessage;
        }

        // Internal Methods (5) 

        /// <summary>
        /// Setup credentials for platform service
        /// </summary>
        internal void SetupCredentials(ICredentials credentials) {
            // These overloads apply the same settings to both clients, keeping results and upload
            // requests in step after construction.
            this.resultsApiWrapper.SetUpCredentials(credentials);
            this.uploadApiWrapper.SetUpCredentials(credentials);
        }

        /// <summary>
        /// Setup credentials for platform service
        /// </summary>
        internal void SetupCredentials(string userName, string password) {
            this.resultsApiWrapper.SetUpCredentials(userName, password);
            this.uploadApiWrapper.SetUpCredentials(userName, password);
        }

        /// <summary>
        /// Setup proxy for platform service
        /// </summary>
        internal void SetupProxy(string host, string port, string userName, string password) {
            // Proxy settings are likewise given to both clients; the overloads differ only in
            // whether proxy credentials, just host and port, or a ready IWebProxy are passed.
            this.resultsApiWrapper.SetUpProxy(host, port, userName, password);
            this.uploadApiWrapper.SetUpProxy(host, port, userName, password);
        }

        /// <summary>
        /// Setup proxy for platform service
        /// </summary>
        internal void SetupProxy(string host, string port) {
            this.resultsApiWrapper.SetUpProxy(host, port);
            this.uploadApiWrapper.SetUpProxy(host, port);
        }

        /// <summary>
        /// Setup proxy for platform service
        /// </summary>
        internal void SetupProxy(IWebProxy proxy) {
            this.resultsApiWrapper.SetUpProxy(proxy);
            this.uploadApiWrapper.SetUpProxy(proxy);
        }

        // Private Methods (12) 

        /// <summary>
        /// Retrieves the custom fields of the concerned build 
        /// id from the Lanbenia platform
        /// </summary>
        /// <param name="application">Xml node having application details</param>
        /// <returns><c>Collection</c> of <c>CustomField</c> fro the concerned build</returns>
        private static Collection<CustomField> RetrieveCustomFields(XmlElement application) {
            var customFields = new Collection<CustomField>();
            try {
                // The application element is serialized and re-parsed so the custom-field queries
                // run against this application alone rather than the whole response.
                string xmlOuterXml = application.OuterXml;
                XmlManager.ConfigureXmlManager(xmlOuterXml, Constants.DomainPrefix);
                XmlNodeList custNavigator = XmlManager.AppCustomFields;
                IDictionary<string, string> custFields = XmlManager.CustomFields;
                if ((custNavigator != null) && (custFields != null)) {
                    foreach (XmlElement nav in custNavigator) {
                        var field = new CustomField();
                        // Every custom-field node becomes a CustomField, even one with an empty
                        // name or value; RetrieveLatestApplications does the filtering.
                        PopulateData(typeof(CustomField), nav, field, custFields);
                        customFields.Add(field);
                    }
                }
            }
            catch (WebException webEx) {
                Logger.Error(Resource.ErrorDetailsMessge + webEx.Message);
                throw new PlatformException(webEx.Message);
            }
            catch (NotSupportedException notSupported) {
                Logger.Error(Resource.ErrorDetailsMessge + notSupported.Message);
                throw new PlatformException(notSupported.Message);
            }
            return customFields;
        }

        /// <summary>
        /// Retrieves the analyses of the concerned build 
        /// id from the Lanbenia platform
        /// </summary>
        /// <param name="buildNode">Xml node having build details</param>
        /// <returns><c>Collection</c> of <c>AnalysisUnit</c> for the concerned build</returns>
        private static Collection<AnalysisUnit> RetrieveAnalysisUnits(XmlElement buildNode) {
            var analysisUnitList = new Collection<AnalysisUnit>();
            try {
                if (buildNode != null) {
                    // Re-parsed from the build element so the analysis units found belong to this
                    // build; a null buildNode yields an empty list.
                    XmlManager.ConfigureXmlManager(buildNode.OuterXml, Constants.DomainPrefix);
                    XmlNodeList analysisUnitNodes = XmlManager.AnalysisUnits;
                    IDictionary<string, string> analysisUnitFields = XmlManager.AnalysisUnitFields;

                    if ((analysisUnitNodes != null) && (analysisUnitFields != null)) {
                        foreach (XmlElement node in analysisUnitNodes) {
                            var analysis = new AnalysisUnit();
                            PopulateData(typeof(AnalysisUnit), node, analysis, analysisUnitFields);
                            analysisUnitList.Add(analysis);
                        }
                    }
                }
            }
            catch (WebException webEx) {
                Logger.Error(Resource.ErrorDetailsMessge + webEx.Message);
                throw new PlatformException(webEx.Message);
            }
            catch (NotSupportedException notSupported) {
                Logger.Error(Resource.ErrorDetailsMessge + notSupported.Message);
                throw new PlatformException(notSupported.Message);
            }
            return analysisUnitList;
        }

        /// <summary>
        /// Retrieves the static, dynamic and manual flaws of the given report
        /// </summary>
        /// <param name="reportNode">Xml node having report details</param>
        /// <returns><c>Collection</c> of <c>Flaw</c> for the concerned report</returns>
        private static Collection<Flaw> RetrieveFlaws(XmlElement reportNode) {
            var flaws = new Collection<Flaw>();
            try {
                if (reportNode != null) {
                    // Re-parsed from the report element; a null reportNode returns an empty
                    // collection.
                    XmlManager.ConfigureXmlManager(reportNode.OuterXml, Constants.DomainPrefix);
                    XmlNodeList staticFlawsNavigator = XmlManager.AllStaticFlaws;
                    XmlNodeList dynamicFlawsNavigator = XmlManager.AllDynamicFlaws;
                    XmlNodeList manualFlawsNavigator = XmlManager.AllManualFlaws;
                    IEnumerable<XmlNode> flawNodes = null;
                    if ((null != staticFlawsNavigator) && (null != dynamicFlawsNavigator) && (null != manualFlawsNavigator)) {
                        // The three lists are concatenated in static, dynamic, manual order, which
                        // is also the order of the returned flaws.
                        flawNodes = staticFlawsNavigator.Cast<XmlNode>().Concat(dynamicFlawsNavigator.Cast<XmlNode>()).Concat(manualFlawsNavigator.Cast<XmlNode>());
                    }
                    flaws = RetrieveBuildFlaws(flawNodes);
                }
            }
            catch (WebException webEx) {
                Logger.Error(Resource.ErrorDetailsMessge + webEx.Message);
                throw new PlatformException(webEx.Message);
            }
            catch (NotSupportedException notSupported) {
                Logger.Error(Resource.ErrorDetailsMessge + notSupported.Message);
                throw new PlatformException(notSupported.Message);
            }
            return flaws;
        }

        /// <summary>
        /// Retrieves the analyses of the given report
        /// </summary>
        /// <param name="reportNode">Xml node having report details</param>
        /// <returns><c>Collection</c> of <c>Analysis</c> for the concerned report</returns>
        private static Collection<Analysis> RetrieveAnalyses(XmlElement reportNode) {
            var analyses = new Collection<Analysis>();
            try {
                if (reportNode != null) {
                    XmlManager.ConfigureXmlManager(reportNode.OuterXml, Constants.DomainPrefix);
                    // Analyses is a Collection of XmlNode, unlike the XmlNodeList used elsewhere;
                    // the foreach casts each entry to XmlElement.
                    Collection<XmlNode> analysesNode = XmlManager.Analyses;
                    IDictionary<string, string> analysisFields = XmlManager.AnalysisFields;
                    if ((analysesNode != null) && (analysisFields != null)) {
                        foreach (XmlElement analysisNode in analysesNode) {
                            var analysis = new Analysis();
                            PopulateData(typeof(Analysis), analysisNode, analysis, analysisFields);
                            // Modules come from each analysis element in turn, so every Analysis
                            // holds only its own scan modules.
                            Collection<ScanModule> modules = RetrieveModules(analysisNode);
                            analysis.SetScanModules(modules);
                            analyses.Add(analysis);
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Every exception type, not just web errors, is logged and rethrown as
                // PlatformException carrying only the message, so the original exception type and
                // stack trace are not passed on.
                Logger.Error(Resource.ErrorDetailsMessge + ex.Message);
                throw new PlatformException(ex.Message);
            }
            return analyses;
        }

        /// <summary>
        /// Retrieves the severity categories of the given report
        /// </summary>
        /// <param name="reportNode">Xml node having report details</param>
        /// <returns><c>Collection</c> of <c>SeverityCategory</c> for the concerned report</returns>
        private static Collection<SeverityCategory> RetrieveSeverityCategories(XmlElement reportNode) {
            var severityCategories = new Collection<SeverityCategory>();
            try {
                if (reportNode != null) {
                    XmlManager.ConfigureXmlManager(reportNode.OuterXml, Constants.DomainPrefix);
                    // Reads the same CategoryNames node list as RetrieveCategoryNames but maps
                    // each node to a SeverityCategory through SeverityCategoryFields; duplicate
                    // ids are not merged here.
                    XmlNodeList categoryNodes = XmlManager.CategoryNames;
                    IDictionary<string, string> categoryFields = XmlManager.SeverityCategoryFields;
                    if ((categoryNodes != null) && (categoryFields != null)) {
                        foreach (XmlElement node in categoryNodes) {
                            var category = new SeverityCategory();
                            PopulateData(typeof(SeverityCategory), node, category, categoryFields);
                            severityCategories.Add(category);
                        }
                    }
                }
            }
            catch (Exception ex) {
                Logger.Error(Resource.ErrorDetailsMessge + ex.Message);
                throw new PlatformException(ex.Message);
            }
            return severityCategories;
        }

        /// <summary>
        /// Retrieves the modules of the given analysis
        /// </summary>
        /// <param name="analysisNode">Xml node having analysis details</param>
        /// <returns><collection>A collection of <c>ScanModules</c></collection></returns>
        private static Collection<ScanModule> RetrieveModules(XmlElement analysisNode) {
            var scanModules = new Collection<ScanModule>();
            try {
                if (analysisNode != null) {
                    string xmlOuterXml = analysisNode.OuterXml;
                    // Re-parsed from the analysis element so only that analysis's modules are
                    // found; RetrieveAnalyses calls this once per analysis.
                    XmlManager.ConfigureXmlManager(xmlOuterXml, Constants.DomainPrefix);
                    XmlNodeList moduleNodes = XmlManager.Modules;
                    IDictionary<string, string> moduleFields = XmlManager.ScanModuleFields;
                    if ((moduleNodes != null) && (moduleFields != null)) {
                        foreach (XmlElement node in moduleNodes) {
                            var module = new ScanModule();
                            PopulateData(typeof(ScanModule), node, module, moduleFields);
                            scanModules.Add(module);
                        }
                    }
                }
            }
            catch (Exception ex) {
                Logger.Error(Resource.ErrorDetailsMessge + ex.Message);
                throw new PlatformException(ex.Message);
            }
            return scanModules;
        }

        /// <summary>
        /// Populates the output collection with the flaws generated as
        /// against the input.
        /// </summary>
        /// <param name="flawNodeList">The flaw <c>XmlNode</c> list.</param>
        /// <returns><c>Collection</c> of <c>Flaw></c></returns>
        private static Collection<Flaw> RetrieveBuildFlaws(IEnumerable<XmlNode> flawNodeList) {
            var flawCollection = new Collection<Flaw>();
            // Each node is cast to XmlElement and yields exactly one Flaw, so the output count
            // equals the input count.
            foreach (XmlNode eachNode in flawNodeList) {
                var flawNode = (XmlElement)eachNode;
                var flaw = new Flaw();
                // The flaw kind is taken from the parent element's name, compared with
                // Constants.StaticFlaw, DynamicFlaw and ManualFlaw. Each branch sets AnalysisType,
                // fills the flaw with that kind's field map and attaches mitigations; a node whose
                // parent matches none of them is still added with default values only.
                if ((flawNode.ParentNode != null) && (flawNode.ParentNode.Name.Equals(Constants.StaticFlaw))) {
                    IDictionary<string, string> flawFields = XmlManager.StaticScanFlawFields;
                    flaw.AnalysisType = Constants.StaticScanName;
                    PopulateData(typeof(Flaw), flawNode, flaw, flawFields);
                    Collection<Mitigation> mits = RetrieveMitigations(flawNode);
                    flaw.SetMitigations(mits);
                }
                if ((flawNode.ParentNode != null) && (flawNode.ParentNode.Name.Equals(Constants.DynamicFlaw))) {
                    flaw.AnalysisType = Constants.DynamicScanName;
                    IDictionary<string, string> flawFields = XmlManager.DynamicScanFlawFields;
                    PopulateData(typeof(Flaw), flawNode, flaw, flawFields);
                    Collection<Mitigation> mits = RetrieveMitigations(flawNode);
                    flaw.SetMitigations(mits);
                }
                if ((flawNode.ParentNode != null) && (flawNode.ParentNode.Name.Equals(Constants.ManualFlaw))) {
                    IDictionary<string, string> flawFields = XmlManager.ManualScanFlawFields;
                    flaw.AnalysisType = Constants.ManualScanName;
                    PopulateData(typeof(Flaw), flawNode, flaw, flawFields);
                    Collection<Mitigation> mits = RetrieveMitigations(flawNode);
                    flaw.SetMitigations(mits);
                    // Only manual flaws get attachments; static and dynamic flaws carry
                    // mitigations alone.
                    Collection<Attachment> attachments = RetrieveAttachments(flawNode);
                    flaw.SetAttachments(attachments);
                }
                flawCollection.Add(flaw);
            }
            return flawCollection;
        }

        /// <summary>
        /// Populates the instance with the content created using
        /// dataNode and the filteringFields as a manual.
        /// </summary>
        /// <param name="instanceType">The type of <c>instance</c></param>
        /// <param name="dataNode">The node that contains the data</param>
        /// <param name="instance">The instance to be populated.</param>
        /// <param name="reportFields">The mapping of instance parameters and data parameters</param>
        private static void PopulateData(System.Type instanceType, XmlElement dataNode, object instance, IDictionary<string, string> reportFields) {
            try {
                // Does nothing when any argument is null. Otherwise each map entry pairs a
                // property name, the key, with an XML attribute or element name, the value.
                if (null != instanceType && (null != dataNode) && (null != instance) && (null != reportFields)) {
                    foreach (KeyValuePair<string, string> field in reportFields) {
                        // The property's type decides how the source text is converted: int, bool
                        // and Uri are read from an attribute only, while string can also fall back
                        // to a descendant element. Properties of any other type are skipped.
                        System.Type tType = instanceType.GetProperty(field.Key).PropertyType;
                        if (null != tType) {
                            if (tType.UnderlyingSystemType.Equals(typeof(int))) {
                                // int uses the invariant culture, so 1000 sets 1000 while 1,000
                                // throws FormatException, which is not caught here.
                                instanceType.GetProperty(field.Key).SetValue(instance, int.Parse(dataNode.Attributes.GetNamedItem(field.Value).Value, CultureInfo.InvariantCulture), null);
                            }
                            if (tType.UnderlyingSystemType.Equals(typeof(bool))) {
                                // bool.Parse accepts only True or False in any letter case, with
                                // surrounding spaces allowed; 1 or yes throw FormatException.
                                instanceType.GetProperty(field.Key).SetValue(instance, bool.Parse(dataNode.Attributes.GetNamedItem(field.Value).Value), null);
                            }
                            if (tType.UnderlyingSystemType.Equals(typeof(Uri))) {
                                // The attribute must hold an absolute URI; the Uri constructor
                                // throws UriFormatException for a relative one.
                                instanceType.GetProperty(field.Key).SetValue(instance, new Uri(dataNode.Attributes.GetNamedItem(field.Value).Value), null);
                            }
                            if (tType.UnderlyingSystemType.Equals(typeof(string))) {
                                // The attribute is tried first: for the map entry Name → app_name,
                                // an element carrying app_name="Web" sets Name to Web.
                                XmlNode node = dataNode.Attributes.GetNamedItem(field.Value);
                                if (null != node) {
                                    instanceType.GetProperty(field.Key).SetValue(instance, node.Value, null);
                                }
                                else {
                                    // Fallback: the first descendant element with that name
                                    // supplies its InnerText, so a flaw element containing a
                                    // description child with text Text sets the property to Text.
                                    // XmlNodeList's indexer returns null when nothing matches,
                                    // which leaves the property unchanged.
                                    XmlNodeList nodes = dataNode.GetElementsByTagName(field.Value);
                                    if (null != nodes[0]) {
                                        instanceType.GetProperty(field.Key).SetValue(instance, nodes[0].InnerText, null);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (ArgumentNullException ex) {
                // Only these two exception types are caught; because the try encloses the whole
                // loop, an error on one map entry leaves the remaining properties unset, and the
                // caller still uses the partly filled instance.
                Logger.Error(ex.Message + ex.Source);
                Logger.Error(ex.StackTrace);
            }
            catch (AmbiguousMatchException ex) {
                Logger.Error(ex.Message + ex.Source);
                Logger.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Retrieves the Attachments for the given Flaw xml
        /// </summary>
        /// <param name="flawNode">The flaw node of type <see cref="XmlElement"/> that contains the data of a flaw to be processed</param>
        /// <returns><c>Collection</c> of <c>Attachment</c></returns>
        private static Collection<Attachment> RetrieveAttachments(XmlElement flawNode) {
            var attachments = new Collection<Attachment>();
            try {
                if (flawNode != null) {
                    XmlManager.ConfigureXmlManager(flawNode.OuterXml, Constants.DomainPrefix);
                    XmlNodeList attachmentNodes = XmlManager.Attachments;
                    IDictionary<string, string> attachmentFields = XmlManager.AttachmentFields;
                    if ((attachmentNodes != null) && (attachmentFields != null)) {
                        foreach (XmlElement node in attachmentNodes) {
                            var attachment = new Attachment();
                            PopulateData(typeof(Attachment), node, attachment, attachmentFields);
                            attachments.Add(attachment);
                        }
                    }
                }
            }
            catch (Exception) {
                // Rethrown unchanged with its original stack; unlike the sibling helpers,
                // attachment errors are neither logged nor wrapped in PlatformException.
                throw;
            }
            return attachments;
        }

        /// <summary>
        /// Retrieves the Mitigations for the given Flaw xml
        /// </summary>
        /// <param name="flawNode">The flaw node of type <see cref="XmlElement"/> that contains the data of a flaw to be processed</param>
        /// <returns><c>Collection</c> of <c>Mitigation</c></returns>
        private static Collection<Mitigation> RetrieveMitigations(XmlElement flawNode) {
            var mitigations = new Collection<Mitigation>();
            try {
                if (flawNode != null) {
                    // Re-parsed from the flaw element so only this flaw's mitigations are
                    // returned; called for every static, dynamic and manual flaw.
                    XmlManager.ConfigureXmlManager(flawNode.OuterXml, Constants.DomainPrefix);
                    XmlNodeList mitigationNodes = XmlManager.Mitigations;
                    IDictionary<string, string> mitigationFields = XmlManager.MitigationFields;
                    if ((mitigationNodes != null) && (mitigationFields != null)) {
                        foreach (XmlElement node in mitigationNodes) {
                            var mitigation = new Mitigation();
                            PopulateData(typeof(Mitigation), node, mitigation, mitigationFields);
                            mitigations.Add(mitigation);
                        }
                    }
                }
            }
            catch (WebException webEx) {
                Logger.Error(Resource.ErrorDetailsMessge + webEx.Message);
                throw new PlatformException(webEx.Message);
            }
            catch (NotSupportedException notSupported) {
                Logger.Error(Resource.ErrorDetailsMessge + notSupported.Message);
                throw new PlatformException(notSupported.Message);
            }
            return mitigations;
        }

        /// <summary>
        /// Retrieves the builds of the concerned application
        /// </summary>
        /// <param name="appNode">Xml node having application details</param>
        /// <returns><c>Collection</c> of <c>Build</c> for the concerned application</returns>
        private static Collection<Data.Build> RetrieveBuilds(XmlElement appNode) {
            var buildList = new Collection<Data.Build>();
            try {
                // Re-parsed from the application element; the build list is taken before the loop,
                // since RetrieveAnalysisUnits reconfigures XmlManager with each build's XML.
                XmlManager.ConfigureXmlManager(appNode.OuterXml, Constants.DomainPrefix);
                XmlNodeList buildNavigator = XmlManager.Builds;
                IDictionary<string, string> buildFields = XmlManager.BuildFields;
                if ((buildNavigator != null) && (buildFields != null)) {
                    foreach (XmlElement node in buildNavigator) {
                        var build = new Data.Build();
                        PopulateData(typeof(Data.Build), node, build, buildFields);
                        Collection<AnalysisUnit> units = RetrieveAnalysisUnits(node);
                        build.SetAnalysisUnits(units);
                        buildList.Add(build);
                    }
                }
            }
            catch (WebException webEx) {
                Logger.Error(Resource.ErrorDetailsMessge + webEx.Message);
                throw new PlatformException(webEx.Message);
            }
            catch (NotSupportedException notSupported) {
                Logger.Error(Resource.ErrorDetailsMessge + notSupported.Message);
                throw new PlatformException(notSupported.Message);
            }
            return buildList;
        }

        /// <summary>
        /// Fetches the application-builds XML through the results client;
        /// RetrieveLatestApplications and RetrieveAccountId both call it, each making its own
        /// request. Web and unsupported-request failures are logged and rethrown as
        /// PlatformException with the original message.
        /// </summary>
        private string RetrieveApplications() {
            try {
                return this.resultsApiWrapper.GetAppBuilds();
            }
            catch (WebException webEx) {
                Logger.Error(Resource.ErrorDetailsMessge + webEx.Message);
                throw new PlatformException(webEx.Message);
            }
            catch (NotSupportedException notSupported) {
                Logger.Error(Resource.ErrorDetailsMessge + notSupported.Message);
                throw new PlatformException(notSupported.Message);
            }
        }

        #endregion Methods 
    }
}
