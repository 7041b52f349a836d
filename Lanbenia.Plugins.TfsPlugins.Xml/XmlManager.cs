using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Lanbenia.Plugins.TfsPlugins.Common;

namespace Lanbenia.Plugins.TfsPlugins.Xml
{
    /// <summary>
    /// Static facade over one report document. Every node query reads XmlSource, NamespacePrefix
    /// and nsmgr, so ConfigureXmlManager must run before any property is read. Until then XmlSource
    /// is null and the queries throw.
    /// </summary>
    public static class XmlManager
    {
        /// <summary>
        /// Instance of <see cref="XmlNamespaceManager"/>.
        /// </summary>
        private static XmlNamespaceManager nsmgr;

        /// <summary>
        /// Logger for this class.
        /// </summary>
        private static readonly Logger Logger = new Logger(typeof(XmlManager));

        /// <summary>
        /// Returns or sets the IXPathNavigable.
        /// </summary>
        public static IXPathNavigable XmlSource { get; set; }

        /// <summary>
        /// Returns the namespace prefix.
        /// </summary>
        public static string NamespacePrefix { get; set; }

        /// <summary>
        /// Returns the application id.
        /// </summary>
        public static string ApplicationId
        {
            get
            {
                // The {0} placeholders in every query are replaced with NamespacePrefix. The
                // prefix has to be the one that nsmgr registered, or the XPath fails to resolve
                // it.
                XmlNode node = RetrieveSingleNode(Constants.XPathApplicationElementWithAppId);
                // The query only matches elements that carry app_id, so the attribute lookup
                // cannot be null when a node is found.
                return node == null ? null : node.Attributes[Constants.AppIdAttributeName].Value;
            }
        }

        /// <summary>
        /// Returns the account id.
        /// </summary>
        public static string AccountId
        {
            get
            {
                XmlNode node = RetrieveSingleNode(Constants.XPathAppListElementWithAccountId);

                return node == null ? null : node.Attributes.GetNamedItem(Constants.XPathAccountIdAttributeName).Value;
            }
        }

        /// <summary>
        /// Returns the list of mitigation nodes.
        /// </summary>
        public static XmlNodeList Mitigations
        {
            get
            {
                return RetrieveNodes(Constants.XPathMitigationElement);
            }
        }

        /// <summary>
        /// Returns the list of attachment (screenshot) nodes.
        /// </summary>
        public static XmlNodeList Attachments
        {
            get
            {
                return RetrieveNodes(Constants.XPathAttachmentElement);
            }
        }

        /// <summary>
        /// Returns the list of static scan flaw nodes.
        /// </summary>
        public static XmlNodeList AllStaticFlaws
        {
            get
            {
                return RetrieveNodes(Constants.XPathAllFlawElementsStatic);
            }
        }

        /// <summary>
        /// Returns the list of dynamic scan flaw nodes.
        /// </summary>
        public static XmlNodeList AllDynamicFlaws
        {
            get
            {
                return RetrieveNodes(Constants.XPathAllFlawElementsDynamic);
            }
        }

        /// <summary>
        /// Returns the list of manual penetration scan flaw nodes.
        /// </summary>
        public static XmlNodeList AllManualFlaws
        {
            get
            {
                return RetrieveNodes(Constants.XPathAllFlawElementsManual);
            }
        }

        /// <summary>
        /// Returns the list of static analysis module nodes.
        /// </summary>
        public static XmlNodeList Modules
        {
            get
            {
                return RetrieveNodes(Constants.XPathModulesElement);
            }
        }

        /// <summary>
        /// Returns the list of application nodes.
        /// </summary>
        public static XmlNodeList Applications
        {
            get
            {
                return RetrieveNodes(Constants.XPathApplicationElement);
            }
        }

        /// <summary>
        /// Returns the list of build nodes.
        /// </summary>
        public static XmlNodeList Builds
        {
            get
            {
                // Only build elements that carry both build_id and version are returned. Builds
                // missing either attribute are silently left out.
                return RetrieveNodes(Constants.XPathBuildElementsWithBuildIdVersion);
            }
        }

        /// <summary>
        /// Returns the list of custom field nodes.
        /// </summary>
        public static XmlNodeList AppCustomFields
        {
            get
            {
                return RetrieveNodes(Constants.XPathApplicationWithCustomFields);
            }
        }

        /// <summary>
        /// Returns the list of analysis unit nodes.
        /// </summary>
        public static XmlNodeList AnalysisUnits
        {
            get
            {
                return RetrieveNodes(Constants.XPathAnalysisUnitElement);
            }
        }

        /// <summary>
        /// Returns the list of severity category nodes.
        /// </summary>
        public static XmlNodeList CategoryNames
        {
            get
            {
                return RetrieveNodes(Constants.XPathCategoryElementWithCategoryIdCategoryName);
            }
        }

        /// <summary>
        /// Returns the list of static, dynamic and manual analysis nodes.
        /// </summary>
        public static Collection<XmlNode> Analyses
        {
            get
            {
                // The order is fixed: static, then dynamic, then manual. Any analysis type missing
                // from the report is skipped, so the collection can be empty but never holds
                // nulls.
                Collection<XmlNode> analyses = new Collection<XmlNode>();
                XmlNode staticNode = RetrieveSingleNode(Constants.XPathStaticAnalysisElement);
                XmlNode dynamicNode = RetrieveSingleNode(Constants.XPathDynamicAnalysisElement);
                XmlNode manualNode = RetrieveSingleNode(Constants.XPathManualAnalysisElement);
                if (staticNode != null)
                {
                    analyses.Add(staticNode);
                }

                if (dynamicNode != null)
                {
                    analyses.Add(dynamicNode);
                }

                if (manualNode != null)
                {
                    analyses.Add(manualNode);
                }

                return analyses;
            }
        }

        /// <summary>
        /// Return the detailed report node.
        /// </summary>
        public static IXPathNavigable DetailReport
        {
            get
            {
                // Returns null unless the detailedreport element carries all four attributes.
                return RetrieveSingleNode(Constants.XPathDetailReportElementInfo);
            }
        }

        /// <summary>
        /// Returns the list of static scan vulnerability field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> StaticScanFlawFields
        {
            get
            {
                return RetrieveFields(Constants.XPathStaticScanFields);
            }
        }

        /// <summary>
        /// Returns the list of dynamic scan vulnerability field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> DynamicScanFlawFields
        {
            get
            {
                return RetrieveFields(Constants.XPathDynamicScanFields);
            }
        }

        /// <summary>
        /// Returns the list of manual penetration scan vulnerability field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> ManualScanFlawFields
        {
            get
            {
                return RetrieveFields(Constants.XPathManualScanFields);
            }
        }

        /// <summary>
        /// Returns the list of static scan description field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> StaticScanDescriptionFields
        {
            get
            {
                return RetrieveFields(Constants.XPathStaticScanDescriptionFields);
            }
        }

        /// <summary>
        /// Returns the list of dynamic scan description field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> DynamicScanDescriptionFields
        {
            get
            {
                return RetrieveFields(Constants.XPathDynamicScanDescriptionFields);
            }
        }

        /// <summary>
        /// Returns the list of manual penetration scan description field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> ManualScanDescriptionFields
        {
            get
            {
                return RetrieveFields(Constants.XPathManualScanDescriptionFields);
            }
        }

        /// <summary>
        /// Returns the list of mitigation description field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> MitigationDescriptionFields
        {
            get
            {
                return RetrieveFields(Constants.XPathMitigationDescriptionFields);
            }
        }

        /// <summary>
        /// Returns the list of analysis unit field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> AnalysisUnitFields
        {
            get
            {
                // The element name in this mapping path is spelled as it stands in the embedded
                // DataMapping resource. Renaming either one alone makes RetrieveFields fail on a
                // null node.
                return RetrieveFields(Constants.XPathAnalysisUnitFields);
            }
        }

        /// <summary>
        /// Returns the list of severity category field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> SeverityCategoryFields
        {
            get
            {
                return RetrieveFields(Constants.XPathSeverityCategoryFields);
            }
        }

        /// <summary>
        /// Returns the list of build field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> BuildFields
        {
            get
            {
                return RetrieveFields(Constants.XPathBuildFields);
            }
        }

        /// <summary>
        /// Returns the list of application field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> ApplicationFields
        {
            get
            {
                return RetrieveFields(Constants.XPathApplicationFields);
            }
        }

        /// <summary>
        /// Returns the list of detail report field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> DetailReportFields
        {
            get
            {
                return RetrieveFields(Constants.XPathDetailReportFields);
            }
        }

        /// <summary>
        /// Returns the list of analysis field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> AnalysisFields
        {
            get
            {
                return RetrieveFields(Constants.XPathAnalysisFields);
            }
        }

        /// <summary>
        /// Returns the list of static analysis module field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> ScanModuleFields
        {
            get
            {
                return RetrieveFields(Constants.XPathScanModuleFields);
            }
        }

        /// <summary>
        /// Returns the list of mitigation field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> MitigationFields
        {
            get
            {
                return RetrieveFields(Constants.XPathMitigationFields);
            }
        }

        /// <summary>
        /// Returns the list of attachment (screenshots) field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> AttachmentFields
        {
            get
            {
                return RetrieveFields(Constants.XPathAttachmentFields);
            }
        }

        /// <summary>
        /// Returns the list of custom field names and its XPath.
        /// </summary>
        public static IDictionary<string, string> CustomFields
        {
            get
            {
                return RetrieveFields(Constants.XPathCustomFields);
            }
        }

        /// <summary>
        /// Parse the value and return a instance of IXPathNavigable.
        /// </summary>
        /// <param name="value">The source value should be in a string.</param>
        /// <returns>The instance of IXPathNavigable</returns>
        public static IXPathNavigable RetrieveXmlDocument(string value)
        {
            // On a parse failure the error is logged and an empty XmlDocument is returned instead
            // of throwing. Callers get a document with no root, and every query on it finds
            // nothing.
            XmlDocument doc = new XmlDocument();

            try
            {
                // Passing a null value throws an ArgumentNullException from GetBytes. That
                // exception is not an XmlException, so it is not caught here.
                using (MemoryStream stream = new MemoryStream(UTF8Encoding.UTF8.GetBytes(value)))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // Prohibiting DTDs and clearing the resolver keep parsing from expanding
                    // entities or fetching external resources. A report that contains a DOCTYPE
                    // causes an XmlException here, which is logged.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    using (XmlReader reader = XmlReader.Create(stream, settings))
                    {
                        try
                        {
                            doc.XmlResolver = null;
                            doc.Load(reader);
                        }
                        catch (XmlException ex)
                        {
                            Logger.Error(ex.Message);
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                Logger.Error(ex.Message);
            }

            return doc;
        }

        /// <summary>
        /// Configures the Xml Manager instance.
        /// </summary>
        /// <param name="value">The value is a string or IXpathNavigable Xml.</param>
        /// <param name="namespacePrefix">The Xml namespace prefix.</param>
        public static void ConfigureXmlManager(object value, string namespacePrefix)
        {
            if (value != null)
            {
                try
                {
                    // Only an exact string or an exact XmlDocument is accepted. Any other type,
                    // including a subclass of XmlDocument, leaves the previous configuration in
                    // place without any message.
                    Type type = value.GetType().UnderlyingSystemType;
                    if (type.Equals(typeof(string)))
                    {
                        XmlSource = RetrieveXmlDocument((string)value);
                        NamespacePrefix = namespacePrefix;
                        // RetrieveXmlDocument always builds an XmlDocument, so this cast holds
                        // even when parsing failed.
                        XmlDocument xmlDocument = (XmlDocument)XmlSource.CreateNavigator().UnderlyingObject;
                        nsmgr = new LanbeniaNamespaceManager(xmlDocument, NamespacePrefix);
                    }

                    if (type.Equals(typeof(XmlDocument)))
                    {
                        NamespacePrefix = namespacePrefix;
                        XmlSource = (XmlDocument)value;
                        // In this branch the caller's document is kept by reference, not copied.
                        // Later changes to it are visible to every query.
                        nsmgr = new LanbeniaNamespaceManager(XmlSource, NamespacePrefix);
                    }
                }
                catch (NullReferenceException ex)
                {
                    Logger.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads the key/value settings file. If the file is encrypted, it is decrypted in memory
        /// first. On success the file is then re-encrypted and written back, so a plain-text file
        /// ends up encrypted after the first read. If the file path is empty, or on XML errors, an
        /// empty dictionary is returned.
        /// </summary>
        public static Dictionary<string, object> RetrieveSettings()
        {
            Dictionary<string, object> settings = new Dictionary<string, object>();
            string fileName = FileUtility.RetrieveSettingsFilePath();
            XmlDocument xmlDocument = null;
            XDocument xmldoc = null;
            bool isEncrypted = false;
            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    xmlDocument = new XmlDocument();
                    // Whitespace is preserved, presumably so the document survives the decrypt and
                    // re-encrypt round trip unaltered before it is saved again.
                    xmlDocument.PreserveWhitespace = true;
                    xmlDocument.Load(fileName);
                    if (xmlDocument != null)
                    {
                        XmlNodeList nodeList = xmlDocument.GetElementsByTagName(Constants.EncryptedData);
                        // If no EncryptedData element is present, the file is treated as plain
                        // text and read as it is.
                        if (nodeList.Count.Equals(0))
                        {
                            using (XmlNodeReader xmlReader = new XmlNodeReader(xmlDocument))
                            {
                                xmlReader.MoveToContent();
                                xmldoc = XDocument.Load(xmlReader);
                            }
                        }
                        else
                        {
                            // If decryption fails, xmldoc stays null. Nothing is returned from the
                            // file, and the file is not rewritten.
                            isEncrypted = Encryption.Decrypt(xmlDocument, "ApplicationSettings");
                            if (isEncrypted)
                            {
                                using (XmlNodeReader xmlReader = new XmlNodeReader(xmlDocument))
                                {
                                    xmlReader.MoveToContent();
                                    xmldoc = XDocument.Load(xmlReader);
                                }
                            }
                        }

                        if (xmldoc != null && xmldoc.Root != null)
                        {
                            // Every child of the root needs key and value attributes. If value is
                            // missing, Attribute returns null and dereferencing it throws
                            // NullReferenceException, which is not caught. A duplicate key makes
                            // ToDictionary throw ArgumentException.
                            settings = xmldoc.Root.Elements().ToDictionary(
                                        element => (string)element.Attribute(Constants.ApplicationSettingAttributeKey),
                                        element => (object)element.Attribute(Constants.ApplicationSettingAttributeValue).Value);

                            // The document is re-encrypted after the values have been read into
                            // the dictionary. The order matters, because xmldoc is a copy taken
                            // before encryption.
                            bool isTokenEncrypted = Encryption.Encrypt(xmlDocument, "ApplicationSettings", "EncryptedElement", "ApplicationSettings");
                            if (isTokenEncrypted)
                            {
                                xmlDocument.Save(fileName);
                            }
                        }
                    }
                }
            }
            catch (XmlException xmlException)
            {
                Logger.Error(xmlException.Message);
            }
            catch (XPathException ex)
            {
                Logger.Error(ex.Message);
            }

            return settings;
        }

        /// <summary>
        /// Writes values into an existing encrypted settings file. Keys are only updated, never
        /// added. The file is saved only if it was encrypted, every key matched an
        /// ApplicationSetting node, and re-encryption succeeded. Otherwise it returns false and
        /// leaves the file untouched.
        /// </summary>
        public static bool SaveSettings(IDictionary<string, object> settings)
        {
            string fileName = FileUtility.RetrieveSettingsFilePath();
            XmlDocument xmlDocument = null;
            int nodesDataUpdated = 0;
            bool isSettingsSaved = false;
            bool isEncrypted = false;
            bool isNodesDataUpdated = false;
            try
            {
                // Null settings return false. An empty fileName leaves xmlDocument null, so the
                // method also returns false.
                if (settings != null)
                {
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        xmlDocument = new XmlDocument();
                        xmlDocument.PreserveWhitespace = true;
                        xmlDocument.Load(fileName);
                    }

                    if (xmlDocument != null)
                    {
                        XmlNodeList nodeList = xmlDocument.GetElementsByTagName(Constants.EncryptedData);
                        if (nodeList.Count != 0)
                        {
                            isEncrypted = Encryption.Decrypt(xmlDocument, "ApplicationSettings");
                        }

                        // A plain-text settings file is never updated here. isEncrypted stays
                        // false, so nothing is saved.
                        if (isEncrypted)
                        {
                            foreach (KeyValuePair<string, object> setting in settings)
                            {
                                // The key is placed between single quotes in the XPath. A key
                                // containing a quote makes the expression invalid, which raises an
                                // XPathException that is logged.
                                XmlNode node = xmlDocument.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, Constants.XPathApplicationSetting, setting.Key));
                                if (node != null)
                                {
                                    if (node.Attributes != null)
                                    {
                                        if (setting.Value != null)
                                        {
                                            // This assumes every matched node has a value
                                            // attribute. If it is missing, the indexer returns
                                            // null and this line throws NullReferenceException,
                                            // which is not caught.
                                            node.Attributes[Constants.ApplicationSettingAttributeValue].Value = setting.Value.ToString();
                                        }
                                        else
                                        {
                                            node.Attributes[Constants.ApplicationSettingAttributeValue].Value = string.Empty;
                                        }
                                    }

                                    ++nodesDataUpdated;
                                }
                                else
                                {
                                    isNodesDataUpdated = false;
                                }
                            }

                            // All keys must have matched. For example, with three settings and two
                            // matching nodes, the count is 2 against 3 and nothing is saved.
                            if (nodesDataUpdated.Equals(settings.Count))
                            {
                                isNodesDataUpdated = true;
                            }
                        }

                        if (isNodesDataUpdated)
                        {
                            isEncrypted = Encryption.Encrypt(xmlDocument, "ApplicationSettings", "EncryptedElement", "ApplicationSettings");
                            if (isEncrypted)
                            {
                                xmlDocument.Save(fileName);
                                isSettingsSaved = true;
                            }
                        }
                    }
                }
            }
            catch (XmlException xmlException)
            {
                Logger.Error(xmlException.Message);
            }
            catch (XPathException ex)
            {
                Logger.Error(ex.Message);
            }

            return isSettingsSaved;
        }

        /// <summary>
        /// Evaluates the given XPath expression and returns the resulting XmlNode that is selected.
        /// Node is selected using xpathExpression. 
        /// </summary>
        /// <param name="xpathExpression">The XPath expression to select a single node.</param>
        /// <returns>The first node that matches the XPath query or a null reference if no matching node is 
        /// found.</returns>
        private static XmlNode RetrieveSingleNode(string xpathExpression)
        {
            // The report document is read through its navigator and cast back to XmlDocument. This
            // only holds because ConfigureXmlManager stores XmlDocument instances.
            XmlDocument xmlDocument = (XmlDocument)XmlSource.CreateNavigator().UnderlyingObject;
            return xmlDocument.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, xpathExpression, NamespacePrefix), nsmgr);
        }

        /// <summary>
        /// Selects a list of the nodes matching the XPath expression.
        /// Nodes are selected using xpathExpression.
        /// </summary>
        /// <param name="xpathExpression">The XPath expression to evaluate.</param>
        /// <returns>An XmlNodeList containing a collection of nodes matching the XPath query. If no nodes match the 
        /// XPath query, the returned collection is empty (has a count = 0).</returns>
        private static XmlNodeList RetrieveNodes(string xpathExpression)
        {
            XmlDocument xmlDocument = (XmlDocument)XmlSource.CreateNavigator().UnderlyingObject;
            return xmlDocument.SelectNodes(string.Format(CultureInfo.InvariantCulture, xpathExpression, NamespacePrefix), nsmgr);
        }

        /// <summary>
        /// Evaluates the given xpath expression and returns the resulting XmlNode that is selected.
        /// Nodes are selected using xpath from data mappings.
        /// </summary>
        /// <param name="xpathExpression">The XPath expression to selects a single node.</param>
        /// <returns>The first node that matches the XPath query or a null reference if no matching node is 
        /// found.</returns>
        private static XmlNode RetrieveFieldNode(string xpathExpression)
        {
            // The embedded DataMapping resource is parsed again on every call. No parsed copy is
            // kept between calls.
            IXPathNavigable doc = RetrieveXmlDocument(Properties.Resources.DataMapping);
            XmlDocument xmlDocument = (XmlDocument)doc.CreateNavigator().UnderlyingObject;
            // The mapping paths contain no {0} and no prefixes, so Format leaves them unchanged.
            // nsmgr is passed in but not used by these paths.
            return xmlDocument.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, xpathExpression, NamespacePrefix), nsmgr);
        }

        /// <summary>
        /// Return the fields defined by the given xpath.
        /// </summary>
        /// <param name="xpath">The XPath expression to selects fields.</param>
        /// <returns>A dictionary containing field names and its XPath.</returns>
        private static IDictionary<string, string> RetrieveFields(string xpath)
        {
            IDictionary<string, string> fields = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(xpath))
            {
                XmlNode flawNode = RetrieveFieldNode(xpath);
                // If the mapping path matches no node, flawNode is null and this throws. Child
                // nodes that are not elements, such as comments, make the XmlElement cast in
                // foreach throw InvalidCastException.
                foreach (XmlElement field in flawNode.ChildNodes)
                {
                    if (field != null)
                    {
                        // The element name is the key and its text is the XPath. A repeated
                        // element name under one mapping throws ArgumentException.
                        fields.Add(field.Name, field.InnerText);
                    }
                }
            }

            return fields;
        }
    }
}
