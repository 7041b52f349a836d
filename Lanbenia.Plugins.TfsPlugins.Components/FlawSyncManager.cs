namespace Lanbenia.Plugins.TfsPlugins.Components
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security;
    using System.Threading.Tasks;
    using System.Text;
    using System.Web;
    using Lanbenia.Plugins.TfsPlugins.Components.Data;
    using Lanbenia.Plugins.TfsPlugins.Common;
    using Lanbenia.Plugins.TfsPlugins.Xml;

    /// <summary>
    /// Provides flaw retrieval and observation notice view functionalities over API.
    /// </summary>
    public class FlawSyncManager
    {
        /// <summary>
        /// Hold instance of logger used to write information to platform log file
        /// </summary>
        private static readonly Logger Logger = new Logger(typeof(FlawSyncManager));

        private static int thresholdNumber;

        /// <summary>
        /// Set flaw import thresholdvalue to true to stop importing
        /// </summary>
        private static bool thresholdValueReached;

        private static bool continueFlawImport;

        /// <summary>
        /// Holds whether the policy grace period of the report has ended
        /// </summary>
        private static bool gracePeriodExpired;

        /// <summary>
        /// Returns AppBuilds data structure.
        /// </summary>
        private static AppBuilds appBuilds;

        private readonly LanbeniaApiWrapper lanbeniaApiHelper;
        private BuildInfo applicationBuildInfo;
        private static string inputUri;

        /// <summary>
        /// Holds user specified TFS server's user name
        /// </summary>
        private static string tfsServerUserNameResponse;

        /// <summary>
        /// Holds user specified TFS server's password
        /// </summary>
        private static string tfsServerPasswordResponse;

        /// <summary>
        /// Holds application settings
        /// </summary>
        private static IDictionary<string, object> appSettings;

        /// <summary>
        /// Holds in active project identified during sync
        /// </summary>
        private static string project;

        /// <summary>
        /// Holds in active project collection identified during sync
        /// </summary>
        private static string projectCollection;

        /// <summary>
        /// Holds user specified TFS server's credentials
        /// </summary>
        private ICredentials teamFoundationcredentials;

        /// <summary>
        /// Retrieved detail report from Lanbenia data
        /// </summary>
        private DetailedReport detailReport;

        /// <summary>
        /// Holds list of selected flaws to be processed
        /// </summary>
        private static List<Flaw> selectedFlaws = new List<Flaw>();

        /// <summary>
        /// Holds application settings availability
        /// </summary>
        private static bool isSettingsAvailable;

        /// <summary>
        /// Holds secured string of user specified TFS server user name
        /// </summary>
        private SecureString teamFoundationServerUserName;

        /// <summary>
        /// Holds secured sting of user specified TFS server password
        /// </summary>
        private SecureString teamFoundationServerPassword;

        /// <summary>
        /// Holds retrieved policy compliance status
        /// </summary>
        private static string policyComplianceStatus;

        /// <summary>
        /// Hold custom field used for Project Collection
        /// </summary>
        private string projectCollectionCustomField;
        private static bool flawImportWithoutThresholdEnabled;

        /// <summary>
        /// Hold custom field used for Project
        /// </summary>
        private string projectCustomField;

        /// <summary>
        /// Holds the list of descriptions of newly created flaw work items
        /// </summary>
        private readonly Collection<string> issueDescriptions = new Collection<string>();

        /// <summary>
        /// Holds the list of retrieved application from the Platform
        /// </summary>
        private static Collection<Application> retrievedApplications = new Collection<Application>();

        /// <summary>
        /// Holds cannot reproduce work items
        /// </summary>
        private Collection<string> cannotReproduceWorkItemDescriptions = new Collection<string>();

        /// <summary>
        /// Initializes a new instance of the FlawSyncManager class.
        /// </summary>
        /// <param name="settings">
        /// Holds the application settings.
        /// </param>
        public FlawSyncManager(IDictionary<string, object> settings)
        {
            // Only the three exception types below are caught and logged. Settings are saved again
            // even when passed in, and the last save happens before validation.
            try
            {
                if (settings != null)
                {
                    ApplicationSettings.SaveApplicationSettings(settings);
                    settings = ApplicationSettings.RetrieveApplicationSettings();
                    appSettings = settings;
                }
                else
                {
                    settings = ApplicationSettings.RetrieveApplicationSettings();
                    appSettings = settings;
                }

                ApplicationSettings.SaveApplicationSettings(settings);
                // Configuration is skipped when SettingsAvailable is not a valid true value, which
                // leaves the API helper and credentials null; SyncFlaws would then fail on first
                // use.
                bool availability = bool.TryParse(settings[Constants.AppSettingAvailable].ToString(), out isSettingsAvailable);

                if (availability && isSettingsAvailable)
                {
                    Logger.Info(Resource.ConfiguringTeamFoundationServerSettingsMessage);
                    TfsApiWrapper.ServerUri = new Uri(settings[Constants.AppSettingsServerUrl].ToString());
                    this.teamFoundationServerUserName = new SecureString();
                    char[] teamFoundationUserName = settings[Constants.AppSettingsTeamFoundationUserNameKey].ToString().ToCharArray();
                    foreach (char userName in teamFoundationUserName)
                    {
                        this.teamFoundationServerUserName.AppendChar(userName);
                    }

                    this.teamFoundationServerPassword = new SecureString();
                    char[] teamFoundationPassword = settings[Constants.AppSettingsTeamFoundationPasswordKey].ToString().ToCharArray();
                    foreach (char password in teamFoundationPassword)
                    {
                        this.teamFoundationServerPassword.AppendChar(password);
                    }

                    this.teamFoundationcredentials = new NetworkCredential(settings[Constants.AppSettingsTeamFoundationUserNameKey].ToString(), settings[Constants.AppSettingsTeamFoundationPasswordKey].ToString());
                    TfsApiWrapper.ConfigureTeamFoundationServer(this.teamFoundationcredentials);

                    Logger.Info(Resource.ConfiguratingPlatformSettingsMessage);
                    string platformUserName = settings[Constants.AppSettingsPlatformUserNameKey].ToString();
                    string platformPassword = settings[Constants.AppSettingsPlatformPasswordKey].ToString();
                    // The value "2" marks an API-only platform account.
                    bool isLanbeniaAPIOnlyUser = settings[Constants.AppSettingsApiCredentialType].ToString().Equals(Constants.CredentialTypeIsIdKey);

                    this.lanbeniaApiHelper = new LanbeniaApiWrapper(platformUserName, platformPassword, isLanbeniaAPIOnlyUser);

                    string threshold = settings[Constants.AppSettingsThresholdNumberKey].ToString();

                    if (!string.IsNullOrEmpty(threshold))
                    {
                        // A value that is not a number throws FormatException, which is not one of
                        // the caught types.
                        thresholdNumber = int.Parse(settings[Constants.AppSettingsThresholdNumberKey].ToString(), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Minus one marks an unset threshold; it is never positive, so unless
                        // AllFlawImport is true no flaw is selected.
                        thresholdNumber = -1;
                    }

                    project = string.Empty;
                    projectCollection = string.Empty;
                    continueFlawImport = true;

                    this.projectCollectionCustomField = settings[Constants.AppSettingsTeamFoundationProjectCollectionKey].ToString();
                    this.projectCustomField = settings[Constants.AppSettingsTeamFoundationProjectKey].ToString();
                    // bool.Parse throws FormatException for anything other than "True" or "False".
                    flawImportWithoutThresholdEnabled = bool.Parse(settings[Constants.AppSettingsAllFlawImport].ToString());
                }
            }
            catch (ArgumentNullException argException)
            {
                Logger.Error(argException.GetType() + Resource.ExceptionLiterals + argException.Message);
                Logger.Error(argException.StackTrace);
            }
            catch (NullReferenceException nullReferenceException)
            {
                Logger.Error(nullReferenceException.GetType() + Resource.ExceptionLiterals + nullReferenceException.Message);
                Logger.Error(nullReferenceException.StackTrace);
            }
            catch (ArgumentException argumentException)
            {
                Logger.Error(argumentException.GetType() + Resource.ExceptionLiterals + argumentException.Message);
                Logger.Error(argumentException.StackTrace);
            }
        }

        /// <summary>
        /// Validate user provided information
        /// </summary>
        /// <param name="key">
        /// / holds the key on which validation has to be performed
        /// </param>
        /// <param name="value">
        /// holds the value to be validated
        /// </param>
        /// <returns>
        /// KeyValuePair of validation message and status.
        /// </returns>
        public static KeyValuePair<string, bool> Validate(string key, object value)
        {
            KeyValuePair<string, bool> validationStatus = new KeyValuePair<string, bool>();

            try
            {
                if (key != null && value != null)
                {
                    // The value is expected to be a string dictionary for the connection and
                    // custom field keys. For other types response is null, and those cases throw.
                    Dictionary<string, string> response = value as Dictionary<string, string>;

                    // evaluate provided key   
                    switch (key)
                    {
                        case Constants.AppSettingTeamFoundationServerConnection:

                            // validate TFS settings   
                            response.TryGetValue(Constants.AppSettingsTeamFoundationUserNameKey, out tfsServerUserNameResponse);
                            response.TryGetValue(Constants.AppSettingsTeamFoundationPasswordKey, out tfsServerPasswordResponse);
                            response.TryGetValue(Constants.AppSettingsServerUrl, out inputUri);

                            Uri serverUri = null;
                            // When the name or URL is missing, the stored name and URL are
                            // validated instead.
                            if (tfsServerUserNameResponse != null && inputUri != null)
                            {
                                serverUri = new Uri(inputUri);
                                validationStatus = Validator.ValidateTeamFoundationServerConnection(tfsServerUserNameResponse, tfsServerPasswordResponse, serverUri);
                            }
                            else
                            {
                                tfsServerUserNameResponse = ApplicationSettings.RetrieveSetting(Constants.AppSettingsTeamFoundationUserNameKey);
                                inputUri = ApplicationSettings.RetrieveSetting(Constants.AppSettingsServerUrl);
                                serverUri = new Uri(inputUri);
                                validationStatus = Validator.ValidateTeamFoundationServerConnection(tfsServerUserNameResponse, tfsServerPasswordResponse, serverUri);
                            }

                            break;

                        case Constants.AppSettingPlatformConnection:     

                            // validate platform settings 
                            string userName;         
                            response.TryGetValue(Constants.AppSettingsPlatformUserNameKey, out userName);
                            string password;
                            response.TryGetValue(Constants.AppSettingsPlatformPasswordKey, out password);
                            string apiCredentialType;
                            response.TryGetValue(Constants.AppSettingsApiCredentialType, out apiCredentialType);
                            // A missing ApiCredentialType counts as a user name and password.
                            bool isLanbeniaAPIOnlyUser = Constants.CredentialTypeIsIdKey.Equals(apiCredentialType);

                            try
                            {
                                if (userName == null)
                                {
                                    userName = ApplicationSettings.RetrieveSetting(Constants.AppSettingsPlatformUserNameKey);
                                }

                                validationStatus = Validator.ValidatePlatformConnection(userName, password, isLanbeniaAPIOnlyUser);
                            }
                            catch (ArgumentException)
                            {
                                validationStatus = new KeyValuePair<string, bool>(Resource.PlatformUnauthorizedMessage, false);
                            }

                            break;

                        case Constants.AppSettingThresholdNumber:
                         
                            // validate throtling number
                            validationStatus = Validator.ValidateThresholdNumber(value.ToString());
                            break;

                        case Constants.AppSettingProjectCollection:
                    
                            // validate the value for the custom field
                            string projetCollection;
                            response.TryGetValue(Constants.AppSettingsTeamFoundationProjectCollectionKey, out projetCollection);
                            validationStatus = Validator.ValidateCustomField(projetCollection, string.Empty);
                            break;

                        case Constants.AppSettingProject:
                    
                            // validate the value for the custom field
                            string project;
                            response.TryGetValue(Constants.AppSettingsTeamFoundationProjectKey, out project);
                            validationStatus = Validator.ValidateCustomField(project, string.Empty);

                            break;

                        case Constants.AppSettingFlawImportSetting:
                    
                            // validate flaw import setting
                            validationStatus = Validator.ValidateFlawImportSetting(value.ToString());
                            break;

                        case Constants.DefaultAllFlawImport:
                        
                            // validate all flaw import confirmation
                            validationStatus = Validator.ValidateConfirmationUserInput(value.ToString());
                            break;

                        case Constants.DefaultScheduleImport:
                          
                            // validate schedule import confirmation
                            validationStatus = Validator.ValidateConfirmationUserInput(value.ToString());
                            break;

                        default:
                            validationStatus = new KeyValuePair<string, bool>(string.Empty, false);
                            break;
                    }
                }
            }
            catch (UriFormatException)
            {
                 // Only a malformed server URL is turned into a failed result. Other exceptions
                 // reach the caller.
                 validationStatus = new KeyValuePair<string, bool>(Resource.InvalidUriMessage, false);
            }

            return validationStatus;
        }

        /// <summary>
        /// Call default implementation to perist application settings
        /// </summary>
        /// <param name="settings">
        /// Holds the user settings
        /// </param>
        /// <returns>
        /// True / false depending on successful save or failure
        /// </returns>
        public static bool SaveApplicationSettings(IDictionary<string, object> settings)
        {
            return ApplicationSettings.SaveApplicationSettings(settings);
        }

        /// <summary>
        /// Call default implementation to retrieve user settings
        /// </summary>
        /// <returns>
        /// Dictionary containing key value combination of application settings
        /// </returns>
        public static IDictionary<string, object> RetrieveSettings()
        {
            return ApplicationSettings.RetrieveApplicationSettings();
        }

        /// <summary>
        /// Sync flaws with TFS 
        /// </summary>
        /// <returns>
        /// If successful returns list of descriptions of newly created flaw work items else empty
        /// </returns>
        public Collection<string> SyncFlaws()
        {
            Collection<string> collectionOfFlawWorkItemDescriptions = new Collection<string>();
            Collection<string> updatedCollectionOfFlawWorkItemDescriptions = new Collection<string>();
            try
            {
                Logger.Info(Resource.ImportFlawInitiatedMessage);

                appBuilds = lanbeniaApiHelper.RetrieveAppBuilds();
                Collection<Application> allAppBuildApplications = appBuilds.Applications;
                ApplicationComparer applicationComparer = new ApplicationComparer();
                List<Application> allAppBuildApplicationsSorted = allAppBuildApplications.ToList();
                // The applications are processed in the order of ApplicationComparer, which
                // decides which applications use up the threshold first.
                allAppBuildApplicationsSorted.Sort(applicationComparer);

                foreach (Application application in allAppBuildApplicationsSorted)
                {
                    if (!thresholdValueReached)
                    {
                        // Applications without custom fields cannot be matched to a project
                        // collection and project, so they are skipped.
                        if (application.CustomFields.Count > 0)
                        {
                            //// Step: Import flaws into work items
                            collectionOfFlawWorkItemDescriptions = this.InitiateFlawImportForApplication(application);

                            //// Step: Collate issue descriptions
                            if (collectionOfFlawWorkItemDescriptions != null && collectionOfFlawWorkItemDescriptions.Count > 0)
                            {
                                foreach (string description in collectionOfFlawWorkItemDescriptions)
                                {
                                    updatedCollectionOfFlawWorkItemDescriptions.Add(description);
                                }

                                collectionOfFlawWorkItemDescriptions.Clear();
                            }
                        }
                    }
                    else
                    {
                        // The flag is reset before leaving the loop so a later SyncFlaws call on
                        // the same process starts with no limit reached.
                        thresholdValueReached = false;
                        break;
                    }
                }

                // Reset here as well so a run that ends normally leaves no limit flag behind for
                // the next run.
                thresholdValueReached = false;
            }
            catch (PlatformException platformException)
            {
                Logger.Error(platformException.GetType() + Resource.ExceptionLiterals + platformException.Message);
                Logger.Error(platformException.StackTrace);
            }
            catch (TeamFoundationException teamFoundationException)
            {
                Logger.Error(teamFoundationException.GetType() + Resource.ExceptionLiterals + teamFoundationException.Message);
                Logger.Error(teamFoundationException.StackTrace);
            }
            catch (NotSupportedException notSupportedException)
            {
                Logger.Error(notSupportedException.GetType() + Resource.ExceptionLiterals + notSupportedException.Message);
                Logger.Error(notSupportedException.StackTrace);
            }
             
            //// Step: Delete data folders
            FileUtility.DeleteDataFolders();
            return updatedCollectionOfFlawWorkItemDescriptions;
        }

        /// <summary>
        /// Updates the work items whose flaws are no longer reported by the application build.
        /// </summary>
        /// <param name="uniqueFlawLinks">
        /// Contains list of unique flaw links of all the flaws retrieved from the application build.
        /// </param>
        /// <param name="applicationName">
        /// Holds the name of the current application being processed fro flaws.
        /// </param>
        /// <returns>
        /// A collection that contains list of flaw descriptions along with work item URL and resolved state work item url respectively
        /// </returns>
        private static Collection<string> UpdateCannotReproduceWorkItems(List<string> uniqueFlawLinks, string applicationName)
        {
            Collection<string> flawIds = new Collection<string>();
            // A null list or empty application name returns an empty collection, and no work items
            // are changed.
            if (uniqueFlawLinks != null && !string.IsNullOrEmpty(applicationName))
            {
                flawIds = TfsApiWrapper.UpdateCannotReproduceWorkItems(uniqueFlawLinks, project, applicationName);
            }

            return flawIds;
        }

        /// <summary>
        /// Method to update the work item status of software
        /// </summary>
        /// <param name="link">
        /// Holds issue id of work item whose status has to be updated
        /// </param>
        /// <param name="status">
        /// Holds updated status of work item
        /// </param>
        ///  <param name="mitigationStatusDescription">
        /// Please provide mitigation status description
        /// </param>
        /// <param name="isMitigated">
        /// IsMitigated will be set to true if flaw is proposed or accepted.
        /// </param>
        private static string UpdateWorkItemStatus(string link, string status, string mitigationStatusDescription, bool isMitigated)
        {
            // A missing link or status leaves the item unchanged and returns an empty description,
            // which callers ignore.
            if (!string.IsNullOrEmpty(link) && !string.IsNullOrEmpty(status))
            {
                return TfsApiWrapper.UpdateWorkItemStatus(link, status, mitigationStatusDescription, project, isMitigated);
            }

            return string.Empty;
        }

        /// <summary>
        /// Get the top number of flaws based on the number specified by the user
        /// </summary>
        /// <param name="allApplicationFlaws">
        /// List of all the flaws from current  application
        /// </param>
        /// <returns>
        /// A list of flaws
        /// </returns>
        private static List<Flaw> RetrieveSelectedFlaws(IEnumerable<Flaw> allApplicationFlaws)
        {
            // The list is a shared static that is cleared and reused on each call, so the returned
            // list stays valid only until the next application is processed.
            selectedFlaws.Clear();

            if (allApplicationFlaws != null)
            {
                // A threshold already at zero when an application is reached stops the run:
                // SyncFlaws leaves its loop on the next application and
                // InitiateFlawImportForApplication skips further work.
                if (thresholdNumber == 0)
                {
                    thresholdValueReached = true;
                    continueFlawImport = false;
                }

                foreach (Flaw flaw in allApplicationFlaws)
                {
                    // With AllFlawImport set the threshold is neither checked nor decremented, so
                    // every flaw goes through the import rules.
                    if (flawImportWithoutThresholdEnabled)
                    {
                        SelectFlawsBasedOnImportSettings(flaw);
                    }
                    else
                    {
                        if (thresholdNumber > 0)
                        {
                            SelectFlawsBasedOnImportSettings(flaw);
                            // The threshold is a static counter consumed across applications, so
                            // it is a budget for the whole run, not per application. With a
                            // threshold of 5 and two applications reporting 3 and 4 flaws, the
                            // first takes 3 and the second only 2.
                            thresholdNumber = thresholdNumber - 1;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            return selectedFlaws;
        }

        /// <summary>
        /// Selects flaws based on the import settings from the platform
        /// </summary>
        /// <param name="flaw">
        /// Flaw retrieved from the detail report.
        /// </param>
        private static void SelectFlawsBasedOnImportSettings(Flaw flaw)
        {
            bool flawsEffectingPolicy = false;
            bool selectAllFlaws = bool.Parse(appSettings[Constants.AppSettingsAllFlawsKey].ToString());
            bool selectAllFlawsEffectingPolicy = bool.Parse(appSettings[Constants.AppSettingsFlawsEffectingPolicyKey].ToString());
            bool selectAllUnmitigatedFlaws = bool.Parse(appSettings[Constants.AppSettingsAllUnmitigatedFlawsKey].ToString());
            bool selectAllUnmitigatedFlawsEffectingPolicy = bool.Parse(appSettings[Constants.AppSettingsAllUnmitigatedFlawsEffectingPolicyKey].ToString());

            // The four rules are applied one after another, not as alternatives, so a flaw
            // matching several rules is added to selectedFlaws more than once. A flaw matching all
            // four appears four times.
            if (selectAllFlaws)
            {
                selectedFlaws.Add(flaw);
            }

            if (selectAllFlawsEffectingPolicy)
            {
                flawsEffectingPolicy = CheckForPolicyViolations(flaw);
                if (flawsEffectingPolicy)
                {
                    selectedFlaws.Add(flaw);
                }
            }

            // Only the exact, case-sensitive text "Not Mitigated" counts as unmitigated.
            if (selectAllUnmitigatedFlaws && flaw.MitigationStatusDescription.Equals(Constants.NotMitigated))
            {
                selectedFlaws.Add(flaw);
            }

            if (selectAllUnmitigatedFlawsEffectingPolicy)
            {
                flawsEffectingPolicy = CheckForPolicyViolations(flaw);
                if (flaw.MitigationStatusDescription.Equals(Constants.NotMitigated) && flawsEffectingPolicy)
                {
                    selectedFlaws.Add(flaw);
                }
            }
        }

        /// <summary>
        /// Checks policy effect for the flaw
        /// </summary>
        /// <param name="flaw">Flaw to be checked for policy</param>
        /// <returns>Returns a boolean whether the flaws effect policy or not</returns>
        private static bool CheckForPolicyViolations(Flaw flaw)
        {
            bool flawsEffectingPolicy = false;
            // A PolicyCompliance value that does not parse as a boolean, including null, is
            // treated as not affecting policy.
            bool success = bool.TryParse(flaw.PolicyCompliance, out flawsEffectingPolicy);
            if (success)
            {
                return flawsEffectingPolicy;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Construct description for flaw
        /// </summary>
        /// <param name="flawItem">
        /// Selected flaw
        /// </param>
        /// <returns>
        /// Formatted description
        /// </returns>
        private static string ConstructIssueDescription(Flaw flawItem)
        {
            string formattedDescription = string.Empty;

            if (flawItem.AnalysisType != null)
            {
                // The mapped severity is stored on the flaw so the description formatter can show
                // it. An unknown analysis type gives an empty description.
                flawItem.SeverityDescription = TfsApiWrapper.RetrieveTeamFoundationIssueSeverity(flawItem.Severity.ToString(CultureInfo.InvariantCulture));

                switch (flawItem.AnalysisType)
                {
                    case Constants.StaticScanName:
                        formattedDescription = HtmlFormatter.Format(flawItem, XmlManager.StaticScanDescriptionFields);
                        break;
                    case Constants.DynamicScanName:
                        formattedDescription = HtmlFormatter.Format(flawItem, XmlManager.DynamicScanDescriptionFields);
                        break;
                    case Constants.ManualScanName:
                        formattedDescription = HtmlFormatter.Format(flawItem, XmlManager.ManualScanDescriptionFields);
                        break;
                }
            }

            return formattedDescription;
        }

        /// <summary>
        /// Construct the mitigation status of the flaw
        /// </summary>
        /// <param name="flawItem">
        /// Selected flaw
        /// </param>
        /// <returns>
        /// The mitigtion status of the flaw
        /// </returns>
        private static string ConstructIssueMitigationStatus(Flaw flawItem)
        {
            StringBuilder formattedMitigations = new StringBuilder();
            Collection<Mitigation> mitigations = flawItem.Mitigations;
            // Mitigations are written newest first, assuming the report lists them oldest first.
            IEnumerable<Mitigation> reversedMitigations = mitigations.Reverse();

            // The status text is HTML-encoded because it goes straight into HTML markup.
            formattedMitigations.AppendLine(Constants.HtmlBoldStartTag + Constants.MitigationStatusHeader + Constants.HtmlColonWithSpace + Constants.HtmlBoldEndTag + HttpUtility.HtmlEncode(flawItem.MitigationStatusDescription));
            formattedMitigations.AppendLine(Constants.HtmlHorizontalLineTag);

            foreach (Mitigation mitigation in reversedMitigations)
            {
                string formattedMitigation = HtmlFormatter.Format(mitigation, XmlManager.MitigationDescriptionFields);
                formattedMitigations.AppendLine(formattedMitigation);
            }
            
            return formattedMitigations.ToString(); 
        }

        /// <summary>
        /// Construct issue summary for TFS
        /// </summary>
        /// <param name="detailReport">
        /// Selected detail report
        /// </param>
        /// <param name="buildInfo">
        /// Holds application build information.
        /// </param>
        /// <param name="flawItem">
        /// Selected flaw
        /// </param>
        /// <returns>
        /// Issue summary
        /// </returns>
        private static string ConstructIssueSummary(DetailedReport detailReport, BuildInfo buildInfo, Flaw flawItem)
        {
            string summary = string.Empty;

            try
            {
                Collection<SeverityCategory> severityCategories = detailReport.SeverityCategories;

                if (severityCategories != null)
                {
                     // When no severity category matches the flaw's category, severityCategory is
                     // null and building the title throws NullReferenceException, which none of
                     // the catches below handle.
                     SeverityCategory severityCategory = severityCategories.FirstOrDefault(category => category.CategoryId == flawItem.CategoryId.ToString(CultureInfo.InvariantCulture));

                    // All three analysis types use the same title format. Any other type leaves
                    // the summary empty.
                    if (flawItem.AnalysisType.Equals(Constants.StaticScanName))
                    {
                        summary = string.Format(CultureInfo.InvariantCulture, Resource.LanbeniaFlawWorkItemTitle, flawItem.AnalysisType.ToLower(CultureInfo.InvariantCulture), severityCategory.CategoryName, detailReport.ApplicationName, buildInfo.BuildVersion, flawItem.FlawId);
                    }

                    if (flawItem.AnalysisType.Equals(Constants.DynamicScanName))
                    {
                        summary = string.Format(CultureInfo.InvariantCulture, Resource.LanbeniaFlawWorkItemTitle, flawItem.AnalysisType.ToLower(CultureInfo.InvariantCulture), severityCategory.CategoryName, detailReport.ApplicationName, buildInfo.BuildVersion, flawItem.FlawId);
                    }

                    if (flawItem.AnalysisType.Equals(Constants.ManualScanName))
                    {
                        summary = string.Format(CultureInfo.InvariantCulture, Resource.LanbeniaFlawWorkItemTitle, flawItem.AnalysisType.ToLower(CultureInfo.InvariantCulture), severityCategory.CategoryName, detailReport.ApplicationName, buildInfo.BuildVersion, flawItem.FlawId);
                    }
                }
            }
            catch (IOException ioException)
            {
                throw new IOException(ioException.Message);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                throw new UnauthorizedAccessException(unauthorizedAccessException.Message);
            }
            catch (ArgumentException argumentException)
            {
                throw new ArgumentException(argumentException.Message);
            }

            // This re-decodes the title's bytes from the system default code page as UTF-8. For
            // plain ASCII the text is unchanged.
            summary = Encoding.UTF8.GetString(Encoding.Default.GetBytes(summary));
            return summary;
        }

        /// <summary>
        /// Generate a valid Lanbenia URL fragment based on received parameters.
        /// </summary>
        /// <param name="accountId">The organization account id.</param>
        /// <param name="applicationId">The application id.</param>
        /// <param name="flawId">The flaw id.</param>
        /// <returns>A valid string URL fragment.</returns>
        private static string GenerateLanbeniaUriFragment(int accountId, int applicationId, int flawId)
        {
            return string.Format(CultureInfo.InvariantCulture, ":{0}:{1}:::::{2}:", accountId, applicationId, flawId);
        }

        /// <summary>
        /// Get detail report
        /// </summary>
        /// <param name="buildInfo">
        /// Holds application build information.
        /// </param>
        /// <returns>
        /// Returns expected detail report else null
        /// </returns>
        private static DetailedReport RetrieveDetailReport(BuildInfo buildInfo)
        {
            DetailedReport detailReport = null;
            string applicationId = buildInfo.ApplicationId.ToString(CultureInfo.InvariantCulture);
            string buildId = buildInfo.BuildId.ToString(CultureInfo.InvariantCulture);

            try
            {
                string fileName = FileUtility.BuildFileName(applicationId, buildId);
                detailReport = LanbeniaApiWrapper.RetrieveDetailReport(fileName);
            }
            catch (Exception exception)
            {
                throw new PlatformException(exception.Message);
            }

            return detailReport;
        }

        /// <summary>
        /// Get the latest build.
        /// </summary>
        /// <param name="application">
        /// holds application
        /// </param>
        /// <returns>
        /// holds latest build
        /// </returns>
        private static Build RetrieveLatestBuild(Application application)
        {
            // The last entry of Builds is taken as the latest build.
            int buildCount = application.Builds.Count;

            if (buildCount == 0)
            {
                return null;
            }
            else if (buildCount > 1)
            {
                return application.Builds[buildCount - 1];
            }
         
            return application.Builds[0];
        }

        /// <summary>
        /// Construct application build information
        /// </summary>
        /// <param name="application">
        /// holds application
        /// </param>
        /// <returns>
        /// returns application build information
        /// </returns>
        private static BuildInfo RetrieveApplicationBuildInfo(Application application)
        {
            BuildInfo buildInfo = new BuildInfo();
            try
            {
                Build applicationBuild = RetrieveLatestBuild(application);
                if (applicationBuild != null)
                {
                    buildInfo.ApplicationId = application.ApplicationId;
                    buildInfo.ApplicationName = application.ApplicationName;
                    buildInfo.BuildId = applicationBuild.BuildId;
                    buildInfo.BuildVersion = applicationBuild.Version;
                    buildInfo.BusinessCriticality = application.BusinessCriticality;
                    buildInfo.IndustrialVertical = application.IndustrialVertical;
                    buildInfo.Origin = application.Origin;
                    buildInfo.IsIssueImported = false;
                }
            }
            catch (Exception exception)
            {
                throw new PlatformException(exception.Message);
            }

            return buildInfo;
        }

        /// <summary>
        /// Checks for results readiness status
        /// </summary>
        /// <param name="application">
        /// holds current application
        /// </param>
        /// <returns>
        /// returns boolean whether the build is ready or not
        /// </returns>
        private static bool RetrieveApplicationBuildResultsReadyStatus(Application application)
        {
           Build currentBuild = RetrieveLatestBuild(application);

            if (currentBuild == null)
            {
                 return false;
            }

            return currentBuild.ResultsReady;
        }

        /// <summary>
        /// Construct attachment file name.
        /// </summary>
        /// <param name="applicationBuildInfo">
        /// holds application build info
        /// </param>
        /// <param name="flawItem">
        /// holds flaw details
        /// </param>
        /// <returns>
        /// returns attachment file name
        /// </returns>
        private static string ConstructAttachmentFileName(BuildInfo applicationBuildInfo, Flaw flawItem)
        {
            string flawId = flawItem.FlawId.ToString(CultureInfo.InvariantCulture);
            return FileUtility.BuildAttachmentFileName(applicationBuildInfo.ApplicationName, applicationBuildInfo.BuildVersion, flawId); 
        }

        /// <summary>
        /// Retrieves the detail report of the latest build of the application and saves it to a file.
        /// </summary>
        /// <param name="application">
        /// Retrieved application.
        /// </param>
        private void SaveDetailedReport(Application application)
        {
            try
            {
                Build applicationBuild = RetrieveLatestBuild(application);
                if (applicationBuild != null)
                {
                    string buildId = applicationBuild.BuildId.ToString(CultureInfo.InvariantCulture);
                    string applicationId = application.ApplicationId.ToString(CultureInfo.InvariantCulture);
                    string fileName = FileUtility.BuildFileName(applicationId, buildId);
                    string detailReportResponse = this.lanbeniaApiHelper.RetrieveDetailedReport(buildId);
                    // A null response is written as an empty stream, so a later read of the file
                    // fails instead of failing here.
                    using (Stream inputStream = new MemoryStream(Encoding.UTF8.GetBytes(detailReportResponse ?? string.Empty)))
                    {
                        if (inputStream.CanRead && !string.IsNullOrEmpty(fileName))
                        {
                            FileUtility.WriteXmlToFile(inputStream, fileName);
                        }
                    }
                }
            }
            catch (FileNotFoundException fileNotFoundException)
            {
                throw new FileNotFoundException(fileNotFoundException.Message);
            }
            catch (FileLoadException fileLoadException)
            {
                throw new FileLoadException(fileLoadException.Message);
            }
        }

        /// <summary>
        /// Extract flaw and initiate flaw import
        /// </summary>
        /// <param name="application">
        /// Holds Application object
        /// </param>
        /// <returns>
        /// Returns Work item Descriptions.
        /// </returns>
        private Collection<string> InitiateFlawImportForApplication(Application application)
        {
            Collection<string> issueDescriptions = new Collection<string>();
            IEnumerable<Flaw> allApplicationFlaws = new Collection<Flaw>();

            if (continueFlawImport)
            {
                if (!thresholdValueReached)
                {
                    Collection<CustomField> customFields = application.CustomFields;
                    IDictionary<string, string> fieldMaps = new Dictionary<string, string>();

                    foreach (CustomField customField in customFields)
                    {
                        fieldMaps.Add(customField.Name, customField.Value);
                    }
            
                    if (customFields.Count > 0)
                    {                    
                        // The default collection and project settings name custom fields; their
                        // values on this application choose the target. A missing field leaves the
                        // static value null, and the application is skipped below.
                        fieldMaps.TryGetValue(this.projectCollectionCustomField, out projectCollection);
                        fieldMaps.TryGetValue(this.projectCustomField, out project);
                    }

                    // project and projectCollection are statics read later by UpdateWorkItemStatus
                    // and UpdateCannotReproduceWorkItems, so they must be set here before any work
                    // item is touched.
                    if (!string.IsNullOrEmpty(projectCollection) && !string.IsNullOrEmpty(project))
                    {
                        Uri serverUri = TfsApiWrapper.ServerUri;
                        var result = Validator.ValidateProjectCollection(projectCollection, serverUri, Encryption.SecureStringToString(this.teamFoundationServerUserName), Encryption.SecureStringToString(this.teamFoundationServerPassword));
                        bool projectCollectionFound = result.Value;

                        if (projectCollectionFound)
                        {
                            result = Validator.ValidateProject(project, projectCollection, serverUri, Encryption.SecureStringToString(this.teamFoundationServerUserName), Encryption.SecureStringToString(this.teamFoundationServerPassword));
                            bool projectFound = result.Value;

                            if (projectFound)
                            {
                                bool resultsReadyStatus = RetrieveApplicationBuildResultsReadyStatus(application);

                                // A null result tells SyncFlaws there is nothing to collect for an
                                // application whose latest build results are not ready.
                                if (!resultsReadyStatus)
                                {
                                    issueDescriptions = null;
                                } 
                                else 
                                {
                                    Logger.Info(Resource.DetailReportSaveInitiatedMessage);
                                    // The report must be written to file first, because
                                    // RetrieveDetailReport reads it back from the file name built
                                    // from the same application and build ids.
                                    SaveDetailedReport(application);
                                    Logger.Info(Resource.DetailReportSaveCompletedMessage);
                           
                                    Logger.Info(Resource.RetrievingApplicationBuildInfoMessage);
                                    applicationBuildInfo = RetrieveApplicationBuildInfo(application);
                                    Logger.Info(Resource.RetrievingApplicationBuildInfoCompletedMessage);
                          
                                    if (applicationBuildInfo != null)
                                    {
                                        Logger.Info(Resource.RetrieveFlawsInitiatedMessage);
                                        detailReport = RetrieveDetailReport(applicationBuildInfo);
                                        if (detailReport != null)
                                        {
                                            allApplicationFlaws = detailReport.Flaws;
                                            policyComplianceStatus = detailReport.PolicyComplianceStatus;
                                            // bool.Parse throws when the report's grace period
                                            // value is not "True" or "False".
                                            gracePeriodExpired = bool.Parse(detailReport.GracePeriodExpired);
                                        }
                                        else
                                        {
                                            Logger.Error(string.Format(CultureInfo.InvariantCulture, Resource.UnableToRetrieveFlawDataMessage, application.ApplicationName));
                                        }
                                
                                        Logger.Info(Resource.RetrieveFlawsCompletedMessage);
                                    }

                                    Logger.Info(Resource.ImportFlawsStartedMessage); 
                                    FlawComparer flawComparer = new FlawComparer();
                                    List<Flaw> selectedFlaws = RetrieveSelectedFlaws(allApplicationFlaws);
                                    Logger.Info(Resource.SelectingFlawsCompletedMessage);  
                                    if (selectedFlaws != null)
                                    {
                                        selectedFlaws.Sort(flawComparer);
                                    }

                                    // The work item store has to be configured for this
                                    // collection, project and application before any flaw is
                                    // imported or compared.
                                    TfsApiWrapper.ConfigureWorkItemStore(this.teamFoundationcredentials, projectCollection, project, application.ApplicationName);
                                    issueDescriptions = this.CreateOrUpdateTeamFoundationServerIssues(selectedFlaws);  
                                    Logger.Info(Resource.ImportFlawsCompletedMessage);
                                }
                            }
                            else
                            {
                                Logger.Warn(result.Key);
                            }
                        }
                        else
                        {
                            Logger.Warn(result.Key);
                        }
                    }
                }
                else
                {
                    Logger.Info(Resource.ThrottleNumberReachedMessage);
                    // The limit flag is cleared after it has stopped one application.
                    thresholdValueReached = false;
                }
            }
            else
            {
                Logger.Info(Resource.ImportFlawsFromAllApplicationsCompleted);
            }

            return issueDescriptions;
        }

        /// <summary>
        /// Create Team Foundation Issue work items
        /// </summary>
        /// <param name="flaws">
        /// List of flaws to be imported
        /// </param>
        /// <returns>
        /// Collection of the newly created flaw work item Descriptions.
        /// </returns>
        private Collection<string> CreateOrUpdateTeamFoundationServerIssues(IEnumerable<Flaw> flaws)
        {
            try
            {
                if (flaws != null)
                {
                    // An empty selection skips creation and the not-reproducible pass, so existing
                    // items for this application are left unchanged.
                    if (flaws.Count() > 0)
                    {
                        Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.CreatingWorkItemsInitiatedMessage, applicationBuildInfo.ApplicationName));
                    
                        var paralleloptions = new ParallelOptions();
                        paralleloptions.MaxDegreeOfParallelism = 10;
                        // Up to ten flaws are imported at once, so ImportFlaw shares
                        // issueDescriptions, applicationBuildInfo, detailReport and the static
                        // project between threads; additions to issueDescriptions are made under a
                        // lock for that reason.
                        Parallel.ForEach(flaws, paralleloptions, ImportFlaw);

                        //// Process cannot reproduce work items
                        ProcessCannotReproduceWorkItems(flaws);
                        Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.CreatingWorkItemsCompletedMessage, applicationBuildInfo.ApplicationName));
                    }
                    else
                    {
                        continueFlawImport = true;
                    }
                }
            }
            catch (PlatformException platformException)
            {
                throw new PlatformException(platformException.Message);
            }
            catch (TeamFoundationException teamFoundationException)
            {
                throw new TeamFoundationException(teamFoundationException.Message);
            }
            catch (AggregateException aggregateException)
            {
                // Parallel.ForEach wraps a flaw's failure; it is thrown on as it is, so the
                // catches of SyncFlaws see its own type.
                throw aggregateException.InnerException;
            }

            // The instance collection is returned and never cleared, so each application's result
            // also holds earlier applications' descriptions. SyncFlaws adds them all again.
            return this.issueDescriptions;
        }

        /// <summary>
        /// Import flaw
        /// </summary>
        /// <param name="flawItem">
        /// Holds flaw information
        /// </param>
        private void ImportFlaw(Flaw flawItem)
        {
            try
            {
                int flawId = flawItem.FlawId;
                int applicationId = applicationBuildInfo.ApplicationId;
                int accountId = appBuilds.AccountId;
                // The fragment is the key that finds an existing work item for the flaw. Account
                // 12, application 345 and flaw 6 give ":12:345:::::6:".
                string link = GenerateLanbeniaUriFragment(accountId, applicationId, flawId);
                Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.WorkItemValidationMessage, link));
                bool isFlawWorkItemCreated = TfsApiWrapper.CheckFlawWorkItemCreated(link, project);

                if (!isFlawWorkItemCreated)
                {
                    Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.WorkItemDoesNotExistMessage, link));

                    //// if not create a new work item
                    string issueSummary = ConstructIssueSummary(detailReport, applicationBuildInfo, flawItem);
                    string attachmentFileName = ConstructAttachmentFileName(applicationBuildInfo, flawItem);

                    //// Step: Set Lanbenia flaw id, title(summary), assigned to, state and description
                    Logger.Info(Resource.PopulatingInformationMessage);
                    FlawWorkItem teamFoundationIssue = this.PopulateTfsIssue(flawItem, issueSummary, link, attachmentFileName);
                    Logger.Info(Resource.PopulatingInformationCompletedMessage);

                    //// And then save it
                    string creationFeedback = TfsApiWrapper.CreateFlawWorkItem(teamFoundationIssue);

                    if (!string.IsNullOrEmpty(creationFeedback))
                    {
                        lock (this.issueDescriptions)
                        {
                            this.issueDescriptions.Add(creationFeedback);
                        }

                        // This flag is set from several threads. It is only ever set to true, so
                        // the order of the writes does not change the result.
                        applicationBuildInfo.IsIssueImported = true;
                    }

                    Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.WorkItemValidationCompletedMessage, link));
                }
                else
                {
                    Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.WorkItemDoesExistMessage, link));
                    Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.WorkItemValidationForPossibleStateUpdatesMessage, link));

                    string resolutionStatus = flawItem.RemediationStatus;
                    string mitigationStatus = flawItem.MitigationStatus;

                    // A flaw with an accepted or proposed mitigation sets the work item to that
                    // status with the mitigation history. Any other flaw takes its remediation
                    // status.
                    if (mitigationStatus == Constants.Accepted || mitigationStatus == Constants.Proposed)
                    {
                        string mitigationStatusDescription = ConstructIssueMitigationStatus(flawItem);
                        // Each parallel import keeps its description in a local of its own.
                        string updatedDescription = UpdateWorkItemStatus(link, mitigationStatus, mitigationStatusDescription, true);

                        if (!string.IsNullOrEmpty(updatedDescription))
                        {
                            lock (this.issueDescriptions)
                            {
                                this.issueDescriptions.Add(updatedDescription);
                            }
                        }
                    }
                    else
                    {
                        string updatedDescription = UpdateWorkItemStatus(link, resolutionStatus, string.Empty, false);
                        if (!string.IsNullOrEmpty(updatedDescription))
                        {
                            lock (this.issueDescriptions)
                            {
                                this.issueDescriptions.Add(updatedDescription);
                            }
                        }
                    }

                    Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.WorkItemValidationForPossibleStateUpdatesCompletedMessage, link));
                }
            }
            catch (PlatformException platformException)
            {
                throw new PlatformException(platformException.Message);
            }
            catch (TeamFoundationException teamFoundationException)
            {
                throw new TeamFoundationException(teamFoundationException.Message);
            }
        }

        /// <summary>
        /// Populate TFS flaw work item information.
        /// </summary>
        /// <param name="flawItem">
        /// Holds flaw information
        /// </param>
        /// <param name="issueSummary">
        /// Holds issue summary
        /// </param>
        /// <param name="link">
        /// Holds flaw link
        /// </param>
        /// <param name="attachmentFileName">
        /// Holds the attachment file name
        /// </param>
        /// <returns>
        /// Returns Team Foundation issue
        /// </returns>
        private FlawWorkItem PopulateTfsIssue(Flaw flawItem, string issueSummary, string link, string attachmentFileName)
        {
            FlawWorkItem teamFoundationIssue = new FlawWorkItem
            {
                FlawId = flawItem.FlawId,
                Title = issueSummary,
                AssignedTo = TfsApiWrapper.RetrieveLoggedInUser(),
                State = Constants.New,
                Reason = Constants.Unsolved,
                CommonWeaknessEnumerationId = flawItem.CommonWeaknessEnumerationId,
                FileName = flawItem.FileName,
                FilePath = flawItem.FilePath,
                FoundIn = flawItem.Module,
                Severity = TfsApiWrapper.RetrieveTeamFoundationIssueSeverity(flawItem.Severity.ToString(CultureInfo.InvariantCulture)),
                History = Constants.WorkItemCreatedMessage,
                Description = ConstructIssueDescription(flawItem),
                ApplicationName = applicationBuildInfo.ApplicationName,
                ApplicationLink = link,
                FlawLink = link,
                Labels = appSettings[Constants.AppSettingsUserSpecifiedLabels].ToString()
            };

            // Attachments are named after application, build version and flaw id so each flaw's
            // files stay apart.
            Collection<Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment> attachmentFiles = TfsApiWrapper.RetrieveAttachment(flawItem.Attachments, attachmentFileName);
            teamFoundationIssue.AddAttachments(attachmentFiles);

            return teamFoundationIssue;
        }

        /// <summary>
        /// Process cannot reproduce work items
        /// </summary>
        /// <param name="flaws">
        /// flaw information.
        /// </param>
        private void ProcessCannotReproduceWorkItems(IEnumerable<Flaw> flaws)
        {
            //// Update cannot reproduce work items
            List<string> flawLinks = this.RetrieveUniqueFlawLinks(flaws);
            Logger.Info(Resource.ValidationForCannotReproduceWorkItemsMessage);

            //// Get the descriptions of cannot reproduce work items to be updated
            this.cannotReproduceWorkItemDescriptions = UpdateCannotReproduceWorkItems(flawLinks, applicationBuildInfo.ApplicationName );


            if (this.cannotReproduceWorkItemDescriptions != null)
            {
                if (this.cannotReproduceWorkItemDescriptions.Count > 0)
                {
                    foreach (string description in this.cannotReproduceWorkItemDescriptions)
                    {
                        if (!string.IsNullOrEmpty(description))
                        {
                            // These additions happen after the parallel loop, so no lock is
                            // needed.
                            this.issueDescriptions.Add(description);
                        }
                    }
                }
                else
                {
                    Logger.Info(Resource.CannotReproduceWorkItemNotFoundMessage);
                }

                Logger.Info(Resource.ValidationForCannotReproduceWorkItemsCompletedMessage);
            }
        }

        /// <summary>
        /// Build the flaw links of the given flaws.
        /// </summary>
        /// <param name="flaws">
        /// holds flaw information.
        /// </param>
        /// <returns>
        /// List of unique flaw links of all the flaws retrieved from the application build.
        /// </returns>
        private List<string> RetrieveUniqueFlawLinks(IEnumerable<Flaw> flaws)
        {
            List<string> flawLinks = new List<string>();
            if (flaws != null)
            {
                IEnumerable<int> flawIds = flaws.Select(item => item.FlawId);
                // Links are built the same way as in ImportFlaw, so they match the keys stored on
                // work items.
                IEnumerable<string> links = flawIds.Select(flawId => new { flawId, applicationId = applicationBuildInfo.ApplicationId })
                    .Select(x => GenerateLanbeniaUriFragment(appBuilds.AccountId, x.applicationId, x.flawId));
                flawLinks.AddRange(links);
            }
            
            return flawLinks;
        }
    }
}
