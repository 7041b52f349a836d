/*
 * Holds compile-time string constants shared across the plugin: XML element and attribute names,
 * XPath templates, regular expressions, setting keys, work item field names, status and severity
 * labels, file name parts, HTML fragments, and Quartz scheduler names and cron expressions.
 * Because these are const, the compiler copies each value into every assembly that uses it, so a
 * changed value takes effect only in code rebuilt against it. Many entries are templates whose
 * {0}, {1} and {2} slots must be filled with String.Format before use. The class has no state and
 * needs no setup.
 */
using System;

namespace Lanbenia.Plugins.TfsPlugins.Common
{
	public static class Constants
	{
		#region Xml Parser

		public const string XmlnsAttributeName = "xmlns";
		public const string DomainName = "LANBENIA";
		/// <summary>
		/// Always twelve asterisks, whatever the length of any real password.
		/// </summary>
		public const string PasswordPlaceholderValue = "************";

		#endregion
		#region Issue Type

		public const string IssueType = "Lanbenia Scan Flaw";

		#endregion

		#region Regex

		/// <summary>
		/// Matches absolute paths only: an optional drive letter and colon, then a leading slash or
		/// backslash, then zero or more directory segments each ended by one or more separators,
		/// then a final segment with an optional trailing separator. A segment may not begin with
		/// two dots unless it begins with three. So "C:\Reports\Out\" and "/data/x" match, while
		/// "C:\..\x" and the relative "Reports\x" do not. The doubled quote inside the character
		/// classes is the verbatim-string escape for one quote character.
		/// </summary>
		public const string AbsolutePathRegex = @"^(([a-zA-Z]:)?[\\/])(((?!\.\.)|(?=\.\.\.)+)[A-Za-z0-9_~+\-.$#()!@=',?%\^&`{}\[\];:"" ]+(\\|/)+)*((?!\.\.)|(?=\.\.\.)+)([A-Za-z0-9_~+\-.$#()!@=',?%\^&`{}\[\];:"" ])+(\\|/)?$";
		public const string UrlRegex = @"(?<url>(http:[/][/]|https:[/][/])([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~\w])*(\w+))";
		/// <summary>
		/// Group 1 is text that starts with a word character and continues through words and
		/// spaces. Group 2 is the shortest text inside the parentheses that follow. For "Secure
		/// Coding Guide (section 4)", group 1 is "Secure Coding Guide" and group 2 is "section 4",
		/// because backtracking gives the last space to \s+.
		/// </summary>
		public const string ReferenceRegex = @"(\w[\w\s]+)\s+\((.*?)\)";
		/// <summary>
		/// A zero-width lookahead, so Regex.Split cuts just before each "References:" and keeps the
		/// marker at the start of the next piece: "Fix it. References: A" becomes "Fix it. " and
		/// "References: A".
		/// </summary>
		public const string ReferenceSplitRegex = @"(?=References:)";
		/// <summary>
		/// Format template for an HTML anchor, where {0} is the href target and {1} the visible
		/// text. Each doubled quote becomes one double-quote character in the verbatim string.
		/// </summary>
		public const string UrlReplaceText = @"<a href=""{0}"">{1}</a>";

		#endregion

		#region Team Foundation

		/// <summary>
		/// The \\ escape stores a single backslash, so the value is "[TEAM FOUNDATION]\Team
		/// Foundation Service Accounts".
		/// </summary>
		public const string TeamFoundationServiceAccountDisplayName = "[TEAM FOUNDATION]\\Team Foundation Service Accounts";
		public const string TeamFoundationAdministrativeAccountDisplayName = "[TEAM FOUNDATION]\\Team Foundation Administrators";

		#endregion

		#region Attribute Name

		public const string AppIdAttributeName = "app_id";

		#endregion

		#region "Flaw Parser Constants"

		public const string DomainPrefix = "lanbenia";
		/// <summary>
		/// These values match the section element names that appear in the flaw XPath templates
		/// below.
		/// </summary>
		public const string StaticFlaw = "staticflaws";
		public const string DynamicFlaw = "dynamicflaws";
		public const string ManualFlaw = "manualflaws";
		public const string FlawSource = "Source";
		public const string FlawLineNumber = "LineNumber";
		public const string FlawCategoryName = "CategoryName";
		public const string FlawType = "Attack Vector";
		public const string CategoryIdAttributeName = "categoryid";
		public const string CategoryNameAttributeName = "categoryname";

		#endregion

		#region "Xpaths"
        
		/// <summary>
		/// {0} sits in the namespace-prefix position of every step, so the value formatted in must
		/// be a prefix bound in the XmlNamespaceManager used for the query, or evaluation throws.
		/// The predicate keeps only static flaws that carry all ten listed attributes; a flaw
		/// missing any one of them is not selected.
		/// </summary>
		public const string XPathAllFlawElements = "//{0}:staticflaws/{0}:flaw[@severity and @categoryname and @issueid and @module and @type and @description and @note and @cweid and @remediationeffort and @remediation_status]";
        /// <summary>
        /// Unlike XPathAllFlawElements, this template and the next two have no attribute predicate,
        /// so they select every flaw element under their section.
        /// </summary>
        public const string XPathAllFlawElementsStatic = "//{0}:staticflaws/{0}:flaw";
        public const string XPathAllFlawElementsDynamic = "//{0}:dynamicflaws/{0}:flaw";
        public const string XPathAllFlawElementsManual = "//{0}:manualflaws/{0}:flaw";
		public const string XPathAppElementsWithAppNameAppId = "//{0}:app[@app_name and @app_id]";
		public const string XPathApplicationElementWithAppId = "//{0}:application[@app_id]";
		public const string XPathStaticAnalysisElement = "//{0}:static-analysis";
		public const string XPathDynamicAnalysisElement = "//{0}:dynamic-analysis";
		public const string XPathManualAnalysisElement = "//{0}:manual-analysis";
		public const string XPathModulesElement = "//{0}:modules/{0}:module";
		public const string XPathApplicationElement = "//{0}:applicationbuilds/{0}:application";
		public const string XPathDetailReportElementInfo = "//{0}:detailedreport[@app_name and @app_id and @version and @build_id]";
		//Flaw Count By Category Wise
        public const string XPathFlawElementsWithCategoryNameRemediationStatusForSeverity = "//{0}:staticflaws/{0}:flaw[@severity='{1}' and @categoryname and @remediation_status]";
		public const string XPathBuildElementsWithBuildIdVersion = "//{0}:build[@build_id and @version]";
		public const string XPathApplicationWithCustomFields = "//{0}:application/{0}:customfield";
		public const string XPathAnalysisUnitElement = "//{0}:analysis_unit[@analysis_type]";
		public const string XPathCategoryElementWithCategoryIdCategoryName = "//{0}:category[@categoryid and @categoryname]";
		public const string XPathMitigationElement = "//{0}:mitigations/{0}:mitigation";
		public const string XPathAttachmentElement = "//{0}:appendix/{0}:screenshot";
		public const string XPathAppListElementWithAccountId = "//{0}:applicationbuilds[@account_id]";
		/// <summary>
		/// A plain attribute name, not an expression. It names the same attribute that
		/// XPathAppListElementWithAccountId requires.
		/// </summary>
		public const string XPathAccountIdAttributeName = "account_id";
		/// <summary>
		/// Has no prefix, so it matches only ApplicationSetting elements in no namespace, at any
		/// depth under an ApplicationSettings element. {0} is placed inside single quotes, so a key
		/// must not contain an apostrophe.
		/// </summary>
		public const string XPathApplicationSetting = "//ApplicationSettings//ApplicationSetting[@key= '{0}' ]";

		//XML Parsing
        public const string XPathStaticScanFields = "/DataMappings/InstanceFieldMapping/Flaw/StaticFlaw";
        /// <summary>
        /// Paths from the document root, so they match only when DataMappings is the root element.
        /// Each one names a mapping node under InstanceFieldMapping.
        /// </summary>
        public const string XPathDynamicScanFields = "/DataMappings/InstanceFieldMapping/Flaw/DynamicFlaw";
        public const string XPathManualScanFields = "/DataMappings/InstanceFieldMapping/Flaw/ManualFlaw";
        public const string XPathAnalysisUnitFields = "/DataMappings/InstanceFieldMapping/AnlysisUnits";
        public const string XPathSeverityCategoryFields = "/DataMappings/InstanceFieldMapping/SeverityCategory";
        public const string XPathBuildFields = "/DataMappings/InstanceFieldMapping/Build";
        public const string XPathApplicationFields = "/DataMappings/InstanceFieldMapping/Application";
        public const string XPathDetailReportFields = "/DataMappings/InstanceFieldMapping/DetailReport";
        public const string XPathAnalysisFields = "/DataMappings/InstanceFieldMapping/Analysis";
        public const string XPathScanModuleFields = "/DataMappings/InstanceFieldMapping/ScanModule";
        public const string XPathMitigationFields = "/DataMappings/InstanceFieldMapping/Mitigation";
        public const string XPathAttachmentFields = "/DataMappings/InstanceFieldMapping/Attachment";
        public const string XPathCustomFields = "/DataMappings/InstanceFieldMapping/CustomField";

		/// <summary>
		/// Uses the same root-anchored form as the InstanceFieldMapping paths, but points at the
		/// DescriptionFieldMappings nodes for each flaw kind and for mitigations.
		/// </summary>
		public const string XPathStaticScanDescriptionFields = "/DataMappings/DescriptionFieldMappings/StaticFlaw";
		public const string XPathDynamicScanDescriptionFields = "/DataMappings/DescriptionFieldMappings/DynamicFlaw";
		public const string XPathManualScanDescriptionFields = "/DataMappings/DescriptionFieldMappings/ManualFlaw";
		public const string XPathMitigationDescriptionFields = "/DataMappings/DescriptionFieldMappings/Mitigation";

		#endregion

		#region "Populate DataTable Constants"

		/// <summary>
		/// Written in %NAME% environment-variable syntax, so it must be expanded, for example with
		/// Environment.ExpandEnvironmentVariables, before it works as a path. The expanded
		/// HOMEDRIVE and HOMEPATH join to form the home folder.
		/// </summary>
		public const string HomeDirectoryPath = "%HOMEDRIVE%%HOMEPATH%";
        /// <summary>
        /// Same string as AppSettingFlawImportSetting, so both constants name one key.
        /// </summary>
        public const string FlawImportSettings = "FlawImportSetting";

        public const string StaticScanName = "Static";
        public const string DynamicScanName = "Dynamic";
        public const string ManualScanName = "Manual";

        #endregion

        #region "Application Settings"

        /// <summary>
        /// AppSettingProjectCollection and AppSettingProject share their values with
        /// DefaultProjectCollection, DefaultProject and the AppSettingsTeamFoundation project keys
        /// below, so all of them resolve to the same two keys.
        /// </summary>
        public const string AppSettingTeamFoundationServerConnection = "TeamFoundationConnection";
        public const string AppSettingPlatformConnection = "PlatformConnection";
        public const string AppSettingThresholdNumber = "Threshold";
        public const string AppSettingProjectCollection = "DefaultProjectCollection";
        public const string AppSettingProject = "DefaultProject";
        public const string AppSettingFlawImportSetting = "FlawImportSetting";
        public const string AppSettingAvailable = "SettingsAvailable";

		#endregion

		#region Default settings

		public const string DefaultThreshold = "DefaultThreshold";
        public const string DefaultProjectCollection = "DefaultProjectCollection";
        public const string DefaultProject = "DefaultProject";
        public const string DefaultAllFlawImport = "DefaultAllFlawImport";
        public const string DefaultImportSettingsOption = "DefaultImportSettingsOption";
        public const string DefaultScheduleImport = "DefaultScheduleImport";
        public const string DefaultScheduleImportOption = "DefaultScheduleImportOption";
        public const string DefaultSaveOption = "DefaultSaveOption";
		#endregion

		#region QAMetricsSettings

		public const string CredentialTypeIsIdKey = "2";
		public const string CredentialTypeIsUsernamePassword = "1";
		public const string ToolName = "FlawSynchronizer";
		public const string ImportToolFolderName = "Lanbenia TFS Flaw Synchronizer";
		public const string ApplicationSettingFileName ="ApplicationSettings.xml";
		public const string AppSettingsAllFlawImport = "AllFlawImport";
		public const string AppSettingsIsUserSelectedApplication = "IsUserSelectedApp";
		public const string AppSettingsImportScheduled = "IsFlawImportScheduled";
		public const string AppSettingsConnectionAttempts = "ConnectionAttempts";
		public const string AppSettingsServerUrl = "ServerUrl";
		public const string AppSettingsThresholdNumberKey = "ThresholdNumber";
        public const string AppSettingsTeamFoundationProjectCollectionKey = "DefaultProjectCollection";
        public const string AppSettingsApiCredentialType = "ApiCredentialType";
		public const string AppSettingsPlatformUserNameKey = "PlatformUsername";
		public const string AppSettingsPlatformPasswordKey = "PlatformPassword";
        public const string AppSettingsTeamFoundationProjectKey = "DefaultProject";
		public const string AppSettingsTeamFoundationUserNameKey = "TfsUserName";
		public const string AppSettingsTeamFoundationPasswordKey = "TfsPassword";
		public const string AppSettingsAllFlawsKey = "AllFlaws";
		public const string AppSettingsFlawsEffectingPolicyKey = "AllFlawsEffectingPolicy";
		public const string AppSettingsAllUnmitigatedFlawsKey = "AllUnmitigatedFlaws";
		public const string AppSettingsAllUnmitigatedFlawsEffectingPolicyKey = "AllUnmitigatedFlawsEffectingPolicy";
		public const string AppSettingsSchedulerTimeSpan = "SchedulerTimeSpan";
		public const string AppSettingsUserSpecifiedLabels = "UserSpecifiedLabels";
		/// <summary>
		/// Together with ApplicationSettingAttributeKey and ApplicationSettingAttributeValue, these
		/// give the element and attribute names of the settings file that XPathApplicationSetting
		/// queries.
		/// </summary>
		public const string ApplicationSettingRootNodeName = "ApplicationSettings";
		public const string ApplicationSettingAttributeKey = "key";
		public const string ApplicationSettingAttributeValue = "value";
		/// <summary>
		/// "EncryptedData" is the element name that the W3C XML Encryption syntax uses for
		/// encrypted content.
		/// </summary>
		public const string EncryptedData = "EncryptedData";
		public const string KeyContainerCSParameter = "XML_ENC_RSA_KEY";

		#endregion

		#region Work Item Attribute

		/// <summary>
		/// Severity and WorkItemSeverity hold the same text, so either one names the same work item
		/// attribute.
		/// </summary>
		public const string Severity = "Severity";
		public const string FoundIn = "Found In";
		public const string Application = "ApplicationName";
		public const string ApplicationLink = "ApplicationLink";
		public const string FlawLink = "FlawLink";
        public const string Label = "Label";
		public const string ReproSteps = "Repro Steps";
		public const string TeamProject = "TeamProject";
		public const string WorkItemCreatedMessage = "Work Item created";
		public const string WorkItemDescriptionReference = "Reference: ";
		public const string CommonWeaknessEnumerationId = "CWE ID";
		public const string WorkItemSeverity = "Severity";

		#endregion

		#region Mitigation

		public const string Reviewer = "Reviewer";
		public const string Action = "Action";
		public const string Date = "Date";
		public const string Description = "Description";
		public const string Comment = "Comment";
        public const string FlawUrl = "Url";
		public const string Exploitable = "Exploitablity";
		public const string Remediation = "Remediation";
        public const string MitigationStatusHeader = "Mitigation Status";
		/// <summary>
		/// A .NET custom format. MM is the two-digit month (mm would be minutes), and HH is the
		/// 24-hour clock, so afternoon hours print as 13 through 23 with no AM/PM marker.
		/// </summary>
		public const string MitigationStatusDateFormat= "MM/dd/yyyy HH:mm:ss";

		#endregion

		#region Status

		public const string Fixed = "Fixed";
		public const string Open = "Open";
		public const string Reopen = "Re-Open";
		public const string New = "New";
		/// <summary>
		/// Lowercase, unlike the other status values, so a case-sensitive comparison will not treat
		/// "accepted" and "Accepted" as equal.
		/// </summary>
		public const string Accepted = "accepted";
		public const string Proposed ="proposed";
		public const string Unsolved = "UnResolved";
		public const string Resolved = "Resolved";
		public const string WillNotFix = "Won't Fix";
		public const string CannotReproduce = "Cannot Reproduce";
		public const string NotMitigated = "Not Mitigated";

		#endregion

		#region Policy Status
		public const string NotPolicyCompliant = "Did Not Pass";

		#endregion

		#region Severity

		public const string VeryHigh = "Very High";
		public const string High = "High";
		public const string Medium = "Medium";
		public const string Low = "Low";
		public const string VeryLow = "VeryLow";
		public const string Information = "Informational";
		public const string One = "1";
		public const string Two = "2";
		public const string Three = "3";
		public const string Four = "4";
		public const string Five = "5";
		public const string Zero= "6";

		#endregion

		#region Files

		public const string DetailReportName = "detail_";
        public const string FileType = "DetailReport";
        public const string Underscore = "_";
        /// <summary>
        /// A single backslash, the Windows directory separator, kept as a string so it can be
        /// joined with the other file-name pieces.
        /// </summary>
        public const string Backslash = "\\";
        public const string FileExtensionSeparator = ".";
		public const string DetailReportFileExtension = ".xml";
		public const string DefaultFolderName = "Lanbenia";
        public const string DefaultDataFolderName = "Data";
		public const string AttachmentFolderName = "Attachment";
		public const string ReportFolderName = "XmlReports";

		#endregion

		#region Html Tags

		public const string HtmlBoldStartTag = "<b>";
		public const string HtmlBoldEndTag = "</b>";
		public const string HtmlBreakTag = "<br/>";
		public const string HtmlParagraphStartTag = "<p>";
		public const string HtmlParagraphEndTag = "</p>";
		public const string HtmlSpanEndTag = "</span>";
        /// <summary>
        /// Single quotes around the attribute values keep the C# string free of escape sequences.
        /// </summary>
        public const string HtmlHorizontalLineTag = "<hr color='#e6e6e6' size='1'>";
		public const string HtmlColonWithSpace = ": ";
		public const string HtmlColonWithoutSpace = ":";
		public const string HtmlStartTag = "<html>";
		public const string HtmlEndTag = "</html>";
		public const string HtmlBodyStartTag = "<body>";
		public const string HtmlBodyEndTag = "</body>";
		public const string HtmlPrestartTag = "<pre>";
		public const string HtmlPreEndTag = "</pre>";
		public const string HtmlHeadStartTag = "<head>";
		public const string HtmlHeadEndTag = "</head>";
		public const string HtmlStyleStartTag = "<style>";
		public const string HtmlStyleEndTag = "</style>";
		/// <summary>
		/// CSS rule text rather than a tag. Once placed inside a style block, it applies to every
		/// pre element.
		/// </summary>
		public const string HtmlPreStyle = "pre { font-family: Segoe UI,Tahoma,Arial,Verdana;color: #000;font-size: 12px;}";
		/// <summary>
		/// white-space:pre keeps spaces and line breaks inside span text exactly as written.
		/// </summary>
		public const string HtmlSpanStyle = "span {display:inline;text-align:center;padding:2px;background-color:#4A6785;color:#FFFFFF;white-space:pre;}";
		public const string HtmlSpanStartTag = "<span>";
		/// <summary>
		/// Two non-breaking space entities. HTML does not collapse these into one the way it
		/// collapses ordinary spaces.
		/// </summary>
		public const string HtmlSpace = "&nbsp;&nbsp;";

		#endregion

		#region Quartz Scheduler

		/// <summary>
		/// Job, group and trigger names come in cron and simple pairs. Quartz identifies a job or
		/// trigger by its name together with its group, so each name must stay unique within its
		/// group.
		/// </summary>
		public const string FlawImportJobName = "flawImportcronJob";
        public const string FlawImportSimpleJobName = "flawImportsimpleJob";
        public const string FlawImportJobGroup = "cronImportGroup";
        public const string FlawImportSimpleJobGroup = "simpleImportGroup";
        public const string FlawImportTriggerName = "flawImportcrontrigger";
        public const string FlawImportSimpleTriggerName = "flawImportsimpletrigger";
		public const string SchedulerInstanceName = "ServerScheduler";
		/// <summary>
		/// Format template for a tcp URI: {0} is the host, {1} the port and {2} the service name.
		/// The three constants that follow are setting keys, not values.
		/// </summary>
		public const string SchedulerProxyAddressFormat = "tcp://{0}:{1}/{2}";
		public const string SchedulerProxyServer = "ScheduelProxyServer";
		public const string SchedulerServiceName = "ScheduleServiceName";
		public const string SchedulerProxyPort = "ScheduleProxyPort";
		/// <summary>
		/// Quartz.NET property names. When quartz.scheduler.proxy is set to true, the scheduler
		/// factory connects to the remote scheduler at quartz.scheduler.proxy.address instead of
		/// running jobs locally.
		/// </summary>
		public const string SchedulerPropertyInstanceName = "quartz.scheduler.instanceName";
		public const string SchedulerPropertyProxy = "quartz.scheduler.proxy";
		public const string SchedulerPropertyProxyAddress = "quartz.scheduler.proxy.address";

		#endregion

		#region Scheduler QuartzServer node setting

		/// <summary>
		/// Quartz cron fields are seconds, minutes, hours, day of month, month, day of week and an
		/// optional year. Here 0 0 0/1 fires at second 0 and minute 0 of every hour starting from
		/// hour 0, on every day (1/1) of every month. The ? leaves day of week unspecified.
		/// </summary>
		public const string ExpressionHourly = "0 0 0/1 1/1 * ? *";
		/// <summary>
		/// Hours 12 with seconds and minutes at 0 fires once a day at 12:00:00. The 1/1 in the
		/// day-of-month field means every day, starting on the first.
		/// </summary>
		public const string ExpressionDaily = "0 0 12 1/1 * ? *";
		/// <summary>
		/// Fires at 12:00 on the first day of every month.
		/// </summary>
		public const string ExpressionMonthly = "0 0 12 1 1/1 ? *";

		#endregion	
	}
}
