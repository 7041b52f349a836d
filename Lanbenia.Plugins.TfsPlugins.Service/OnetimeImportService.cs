using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lanbenia.Plugins.TfsPlugins.Common;
using Lanbenia.Plugins.TfsPlugins.Components;
using Lanbenia.Plugins.TfsPlugins.Scheduler;

namespace Lanbenia.Plugins.TfsPlugins.Service
{
    /// <summary>
    /// Runs a flaw import either immediately or through the scheduler, chosen per call from the
    /// settings dictionary.
    /// </summary>
    public class OnetimeImportService : ITeamFoundationImportService
    {
        private Collection<string> issues;
        private FlawSyncManager tfsManager;
        private IDictionary<string, object> importSettings;
        private static readonly Logger Logger = new Logger(typeof(OnetimeImportService));

        /// <summary>
        /// These flags are fields, so a value parsed on one call stays in effect for later calls
        /// that skip parsing.
        /// </summary>
        private bool appSettingsAvailable = false, isFlawImportScheduled = false;

        /// <summary>
        /// Constructor initializes the import settings.
        /// </summary>
        public OnetimeImportService()
        {
            this.importSettings = FlawSyncManager.RetrieveSettings();
        }

        public IDictionary<string, object> ImportSettings => this.importSettings;

        /// <summary>
        /// This function saves the UTA configuration settings.
        /// </summary>
        public static bool SaveSettings(IDictionary<string, object> settings)
        {
            return FlawSyncManager.SaveApplicationSettings(settings);
        }

        /// <summary>
        /// Entry point for the UTA configuration, this method is responsible to exceute the flaw import and 
        /// scheduled import.
        /// </summary>
        public Collection<string> ImportFlaws(IDictionary<string, object> settings)
        {
            int schedulerTimeSpanOption = 0;
            bool appSettingsAvailableParseSuccess = false, isFlawImportScheduledParseSuccess = false;
            this.issues = null;

            try
            {
                // A dictionary with zero or one entry is ignored, and null is returned.
                if (settings != null && settings.Count > 1)
                {
                    // Throws KeyNotFoundException if the key is absent, and that exception is not
                    // caught below.
                    appSettingsAvailableParseSuccess = bool.TryParse(settings[Constants.AppSettingAvailable].ToString(), out this.appSettingsAvailable);

                    if (appSettingsAvailableParseSuccess && this.appSettingsAvailable)
                    {
                        isFlawImportScheduledParseSuccess = bool.TryParse(settings[Constants.AppSettingsImportScheduled].ToString(), out this.isFlawImportScheduled);

                        bool schedulerTimeSpanOptionParseSuccess = int.TryParse(settings[Constants.AppSettingsSchedulerTimeSpan].ToString(), out schedulerTimeSpanOption);

                        // An unparsable schedule flag falls back to an immediate import rather
                        // than failing.
                        if (!isFlawImportScheduledParseSuccess)
                            this.isFlawImportScheduled = false;

                        // An unparsable time span falls back to option 1, so a scheduled import
                        // always gets an option.
                        if (!schedulerTimeSpanOptionParseSuccess)
                            schedulerTimeSpanOption = 1;
                    }

                    // When SettingsAvailable is false or unparsable, no flags are reparsed and the
                    // previous scheduled state decides the path.
                    if (this.isFlawImportScheduled)
                    { 
                        // The scheduled path imports nothing now, so it returns null.
                        this.ExecuteScheduledImport(schedulerTimeSpanOption, settings);
                    }
                    else
                    {
                        this.tfsManager = new FlawSyncManager(settings);
                        this.issues = this.tfsManager.SyncFlaws();
                    }
                }
            }
            catch (PlatformException e)
            {
                Logger.Error(e.Message + e.Source);
            }
            catch (TeamFoundationException e)
            {
                Logger.Error(e.Message + e.Source);
            }
            catch (NotSupportedException e)
            {
                Logger.Error(e.Message + e.Source);
            }
            catch (NullReferenceException e)
            {
                Logger.Error(e.Message);
                if (e.InnerException != null)
                    Logger.Error(e.InnerException.Message);
                Logger.Error(e.StackTrace);
            }

            // Null unless this call's immediate import has completed without one of the caught
            // exceptions.
            return this.issues;
        }

        /// <summary>
        /// This method is used to validate the values provided by user from UTA config settings.
        /// </summary>
        public KeyValuePair<string, bool> Validate(string key, object value)
        {
            return FlawSyncManager.Validate(key, value);
        }

        /// <summary>
        /// This method is responsible to invoke the scheduler component for its import execution as per the configuration settings made in the UTA to schedule the bug import.
        /// </summary>
        public void ExecuteScheduledImport(int schedulerTimeSpanOption, IDictionary<string, object> settings)
        {
            ImportScheduler importScheduler = new ImportScheduler();
            importScheduler.ExecuteScheduler(schedulerTimeSpanOption, settings);
        }
    }
}
