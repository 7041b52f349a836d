namespace Lanbenia.Plugins.TfsPlugins.UI {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource() {
        }
        
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Lanbenia.Plugins.TfsPlugins.UI.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AllFlawAffectingPolicyImportMessage {
            get {
                return ResourceManager.GetString("AllFlawAffectingPolicyImportMessage", resourceCulture);
            }
        }
        
        internal static string AllFlawImportMessage {
            get {
                return ResourceManager.GetString("AllFlawImportMessage", resourceCulture);
            }
        }
        
        internal static string AllUnmitigatedAffectingPolicyImportMessage {
            get {
                return ResourceManager.GetString("AllUnmitigatedAffectingPolicyImportMessage", resourceCulture);
            }
        }
        
        internal static string AllUnmitigatedFlawImportMessage {
            get {
                return ResourceManager.GetString("AllUnmitigatedFlawImportMessage", resourceCulture);
            }
        }
        
        internal static string ApplicationContinueMessage {
            get {
                return ResourceManager.GetString("ApplicationContinueMessage", resourceCulture);
            }
        }
        
        internal static string ApplicationErrorMessage {
            get {
                return ResourceManager.GetString("ApplicationErrorMessage", resourceCulture);
            }
        }
        
        internal static string ApplicationExitMessage {
            get {
                return ResourceManager.GetString("ApplicationExitMessage", resourceCulture);
            }
        }
        
        internal static string Backspace {
            get {
                return ResourceManager.GetString("Backspace", resourceCulture);
            }
        }
        
        internal static string ConsoleResponseNo {
            get {
                return ResourceManager.GetString("ConsoleResponseNo", resourceCulture);
            }
        }
        
        internal static string ConsoleResponseYes {
            get {
                return ResourceManager.GetString("ConsoleResponseYes", resourceCulture);
            }
        }
        
        internal static string ConsoleTitleDescription {
            get {
                return ResourceManager.GetString("ConsoleTitleDescription", resourceCulture);
            }
        }
        
        internal static string CredentialTypeOptionOne {
            get {
                return ResourceManager.GetString("CredentialTypeOptionOne", resourceCulture);
            }
        }
        
        internal static string CredentialTypeOptionTwo {
            get {
                return ResourceManager.GetString("CredentialTypeOptionTwo", resourceCulture);
            }
        }
        
        internal static string DisplayFormat {
            get {
                return ResourceManager.GetString("DisplayFormat", resourceCulture);
            }
        }
        
        internal static string FlawImportCompletedMessage {
            get {
                return ResourceManager.GetString("FlawImportCompletedMessage", resourceCulture);
            }
        }
        
        internal static string FlawImportInitiatedMessage {
            get {
                return ResourceManager.GetString("FlawImportInitiatedMessage", resourceCulture);
            }
        }
        
        internal static string FlawImportScheduledMessage {
            get {
                return ResourceManager.GetString("FlawImportScheduledMessage", resourceCulture);
            }
        }
        
        internal static string FlawSynchronizerReadPassword {
            get {
                return ResourceManager.GetString("FlawSynchronizerReadPassword", resourceCulture);
            }
        }
        
        internal static string ImportConfirmationWithAvailableSettings {
            get {
                return ResourceManager.GetString("ImportConfirmationWithAvailableSettings", resourceCulture);
            }
        }
        
        internal static string ImportFromAllFlawsMessage {
            get {
                return ResourceManager.GetString("ImportFromAllFlawsMessage", resourceCulture);
            }
        }
        
        internal static string ImportFromAvailableSettingsMessage {
            get {
                return ResourceManager.GetString("ImportFromAvailableSettingsMessage", resourceCulture);
            }
        }
        
        internal static string ImportSettingSpecifyMessage {
            get {
                return ResourceManager.GetString("ImportSettingSpecifyMessage", resourceCulture);
            }
        }
        
        internal static string ImportSummary {
            get {
                return ResourceManager.GetString("ImportSummary", resourceCulture);
            }
        }
        
        internal static string InvalidResponseMessage {
            get {
                return ResourceManager.GetString("InvalidResponseMessage", resourceCulture);
            }
        }
        
        internal static string InvalidSelectionMessage {
            get {
                return ResourceManager.GetString("InvalidSelectionMessage", resourceCulture);
            }
        }
        
        internal static string LabelsNotSpecifiedMessage {
            get {
                return ResourceManager.GetString("LabelsNotSpecifiedMessage", resourceCulture);
            }
        }
        
        internal static string NoFlawsToBeImportedMessage {
            get {
                return ResourceManager.GetString("NoFlawsToBeImportedMessage", resourceCulture);
            }
        }
        
        internal static string NotApplicableMessage {
            get {
                return ResourceManager.GetString("NotApplicableMessage", resourceCulture);
            }
        }
        
        internal static string PlatformConnectionAttemptExceedMessage {
            get {
                return ResourceManager.GetString("PlatformConnectionAttemptExceedMessage", resourceCulture);
            }
        }
        
        internal static string PlatformConnectionSuccessfulMessage {
            get {
                return ResourceManager.GetString("PlatformConnectionSuccessfulMessage", resourceCulture);
            }
        }
        
        internal static string SavedSettingsMessage {
            get {
                return ResourceManager.GetString("SavedSettingsMessage", resourceCulture);
            }
        }
        
        internal static string SaveImportSettingsMessage {
            get {
                return ResourceManager.GetString("SaveImportSettingsMessage", resourceCulture);
            }
        }
        
        internal static string SaveOptionOne {
            get {
                return ResourceManager.GetString("SaveOptionOne", resourceCulture);
            }
        }
        
        internal static string SaveOptionTwo {
            get {
                return ResourceManager.GetString("SaveOptionTwo", resourceCulture);
            }
        }
        
        internal static string SaveSettingsNotSuccessFulMessage {
            get {
                return ResourceManager.GetString("SaveSettingsNotSuccessFulMessage", resourceCulture);
            }
        }
        
        internal static string SavingSettingsMessage {
            get {
                return ResourceManager.GetString("SavingSettingsMessage", resourceCulture);
            }
        }
        
        internal static string ScheduleflawImportConfirmMessage {
            get {
                return ResourceManager.GetString("ScheduleflawImportConfirmMessage", resourceCulture);
            }
        }
        
        internal static string ScheduleOptionOne {
            get {
                return ResourceManager.GetString("ScheduleOptionOne", resourceCulture);
            }
        }
        
        internal static string ScheduleOptionThree {
            get {
                return ResourceManager.GetString("ScheduleOptionThree", resourceCulture);
            }
        }
        
        internal static string ScheduleOptionTwo {
            get {
                return ResourceManager.GetString("ScheduleOptionTwo", resourceCulture);
            }
        }
        
        internal static string SelectApiCredentialType {
            get {
                return ResourceManager.GetString("SelectApiCredentialType", resourceCulture);
            }
        }
        
        internal static string SelectFlawImportOptionMessage {
            get {
                return ResourceManager.GetString("SelectFlawImportOptionMessage", resourceCulture);
            }
        }
        
        internal static string SelectSaveOptionMessage {
            get {
                return ResourceManager.GetString("SelectSaveOptionMessage", resourceCulture);
            }
        }
        
        internal static string SelectScheduleOptionMessage {
            get {
                return ResourceManager.GetString("SelectScheduleOptionMessage", resourceCulture);
            }
        }
        
        internal static string SettingSaveNotSuccessFullMessage {
            get {
                return ResourceManager.GetString("SettingSaveNotSuccessFullMessage", resourceCulture);
            }
        }
        
        internal static string ShowAvailableAllFlawImportEnabled {
            get {
                return ResourceManager.GetString("ShowAvailableAllFlawImportEnabled", resourceCulture);
            }
        }
        
        internal static string ShowAvailableFlawImportOption {
            get {
                return ResourceManager.GetString("ShowAvailableFlawImportOption", resourceCulture);
            }
        }
        
        internal static string ShowAvailableImportThreshold {
            get {
                return ResourceManager.GetString("ShowAvailableImportThreshold", resourceCulture);
            }
        }
        
        internal static string ShowAvailableLabels {
            get {
                return ResourceManager.GetString("ShowAvailableLabels", resourceCulture);
            }
        }
        
        internal static string ShowAvailablePlatformId {
            get {
                return ResourceManager.GetString("ShowAvailablePlatformId", resourceCulture);
            }
        }
        
        internal static string ShowAvailablePlatformKey {
            get {
                return ResourceManager.GetString("ShowAvailablePlatformKey", resourceCulture);
            }
        }
        
        internal static string ShowAvailablePlatformPassword {
            get {
                return ResourceManager.GetString("ShowAvailablePlatformPassword", resourceCulture);
            }
        }
        
        internal static string ShowAvailablePlatformUserName {
            get {
                return ResourceManager.GetString("ShowAvailablePlatformUserName", resourceCulture);
            }
        }
        
        internal static string ShowAvailableProject {
            get {
                return ResourceManager.GetString("ShowAvailableProject", resourceCulture);
            }
        }
        
        internal static string ShowAvailableProjectCollection {
            get {
                return ResourceManager.GetString("ShowAvailableProjectCollection", resourceCulture);
            }
        }
        
        internal static string ShowAvailableTeamFoundationPassword {
            get {
                return ResourceManager.GetString("ShowAvailableTeamFoundationPassword", resourceCulture);
            }
        }
        
        internal static string ShowAvailableTeamFoundationUrl {
            get {
                return ResourceManager.GetString("ShowAvailableTeamFoundationUrl", resourceCulture);
            }
        }
        
        internal static string ShowAvailableTeamFoundationUserName {
            get {
                return ResourceManager.GetString("ShowAvailableTeamFoundationUserName", resourceCulture);
            }
        }
        
        internal static string ShowScheduleOptionSelected {
            get {
                return ResourceManager.GetString("ShowScheduleOptionSelected", resourceCulture);
            }
        }
        
        internal static string ShowSchedulerEnabled {
            get {
                return ResourceManager.GetString("ShowSchedulerEnabled", resourceCulture);
            }
        }
        
        internal static string SpecifyApiCredentialType {
            get {
                return ResourceManager.GetString("SpecifyApiCredentialType", resourceCulture);
            }
        }
        
        internal static string SpecifyDefaultCollectionCustomFieldMessage {
            get {
                return ResourceManager.GetString("SpecifyDefaultCollectionCustomFieldMessage", resourceCulture);
            }
        }
        
        internal static string SpecifyDefaultProjectCustomFieldMessage {
            get {
                return ResourceManager.GetString("SpecifyDefaultProjectCustomFieldMessage", resourceCulture);
            }
        }
        
        internal static string SpecifyFlawImportOptionMessage {
            get {
                return ResourceManager.GetString("SpecifyFlawImportOptionMessage", resourceCulture);
            }
        }
        
        internal static string SpecifyLabelForWorkItems {
            get {
                return ResourceManager.GetString("SpecifyLabelForWorkItems", resourceCulture);
            }
        }
        
        internal static string SpecifyPlatformId {
            get {
                return ResourceManager.GetString("SpecifyPlatformId", resourceCulture);
            }
        }
        
        internal static string SpecifyPlatformKey {
            get {
                return ResourceManager.GetString("SpecifyPlatformKey", resourceCulture);
            }
        }
        
        internal static string SpecifyPlatformPassword {
            get {
                return ResourceManager.GetString("SpecifyPlatformPassword", resourceCulture);
            }
        }
        
        internal static string SpecifyPlatformSettingsMessage {
            get {
                return ResourceManager.GetString("SpecifyPlatformSettingsMessage", resourceCulture);
            }
        }
        
        internal static string SpecifyPlatformUserName {
            get {
                return ResourceManager.GetString("SpecifyPlatformUserName", resourceCulture);
            }
        }
        
        internal static string SpecifySaveOptionMessage {
            get {
                return ResourceManager.GetString("SpecifySaveOptionMessage", resourceCulture);
            }
        }
        
        internal static string SpecifyScheduleOptionMesssage {
            get {
                return ResourceManager.GetString("SpecifyScheduleOptionMesssage", resourceCulture);
            }
        }
        
        internal static string SpecifyTeamFoundationPassword {
            get {
                return ResourceManager.GetString("SpecifyTeamFoundationPassword", resourceCulture);
            }
        }
        
        internal static string SpecifyTeamFoundationServerSettingsMessage {
            get {
                return ResourceManager.GetString("SpecifyTeamFoundationServerSettingsMessage", resourceCulture);
            }
        }
        
        internal static string SpecifyTeamFoundationUrlMessage {
            get {
                return ResourceManager.GetString("SpecifyTeamFoundationUrlMessage", resourceCulture);
            }
        }
        
        internal static string SpecifyTeamFoundationUserName {
            get {
                return ResourceManager.GetString("SpecifyTeamFoundationUserName", resourceCulture);
            }
        }
        
        internal static string SpecifyThresholdNumberMessage {
            get {
                return ResourceManager.GetString("SpecifyThresholdNumberMessage", resourceCulture);
            }
        }
        
        internal static string TeamFoundationConnectionAttemptExceedMessage {
            get {
                return ResourceManager.GetString("TeamFoundationConnectionAttemptExceedMessage", resourceCulture);
            }
        }
        
        internal static string TeamFoundationServerConnectionSuccesful {
            get {
                return ResourceManager.GetString("TeamFoundationServerConnectionSuccesful", resourceCulture);
            }
        }
        
        internal static string TimeTakeForFlawImportFormat {
            get {
                return ResourceManager.GetString("TimeTakeForFlawImportFormat", resourceCulture);
            }
        }
        
        internal static string WorkItemDescriptionFormat {
            get {
                return ResourceManager.GetString("WorkItemDescriptionFormat", resourceCulture);
            }
        }
    }
}
