/*
 * Turns a numeric schedule option into a Quartz cron expression and passes it, with the caller's
 * settings dictionary, to AddJobDetailsAndSchedule. Option 1 is hourly, 2 daily and 3 weekly, and
 * any other value is hourly. GetScheduler builds a Quartz scheduler configured as a proxy, with
 * its instance name and address read from app settings. FlawImportJob is the job Quartz fires. It
 * rebuilds a settings dictionary from the job's data map, constructs a FlawSyncManager from it and
 * runs SyncFlaws before returning.
 */
using Quartz;
using Quartz.Impl;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using Lanbenia.Plugins.TfsPlugins.Common;
using Lanbenia.Plugins.TfsPlugins.Components;

namespace Lanbenia.Plugins.TfsPlugins.Scheduler
{
    /// <summary>
    /// Schedules the flaw import job at the specified time interval.
    /// </summary>
    public partial class ImportScheduler
    {
        private static readonly Logger Logger = new Logger(typeof(ImportScheduler));
        /// <summary>
        /// Only SchedulerException is caught here, so any other exception thrown while scheduling
        /// reaches the caller.
        /// </summary>
        public void ExecuteScheduler(int schedulerOption, IDictionary<string, object> settings)
        {
            string cronExpression = string.Empty;
            string message = string.Empty;

            try
            {
                Logger.Info(Resource.FlawImportScheduledMessage);

                // For example, an option of 3 picks the weekly expression below, and the same
                // settings dictionary goes on to AddJobDetailsAndSchedule unchanged.
                switch (schedulerOption)
                {
                    case 1: message = Resource.HourlyScheduleFlawImportMessage;
                        cronExpression = Constants.ExpressionHourly;
                        AddJobDetailsAndSchedule(cronExpression, settings);
                        break;
                    case 2: message = Resource.DailyScheduleFlawImportMessage;
                        cronExpression = Constants.ExpressionDaily;
                        AddJobDetailsAndSchedule(cronExpression, settings);
                        break;
                    // Quartz cron fields run seconds, minutes, hours, day-of-month, month,
                    // day-of-week and year, and day-of-month must be "?" when a day of week is
                    // given.
                    case 3: message = Resource.WeeklyScheduleFlawImportMessage;
                        // This fires once a week, on Sunday at 12:00.
                        cronExpression = "0 0 12 ? * SUN *";
                        AddJobDetailsAndSchedule(cronExpression, settings);
                        break;
                    // Any option outside 1 to 3, such as 0 or 7, is scheduled hourly, exactly like
                    // option 1.
                    default: message = Resource.HourlyScheduleFlawImportMessage;
                        cronExpression = Constants.ExpressionHourly;
                        AddJobDetailsAndSchedule(cronExpression, settings);
                        break;
                }
            }
            catch (SchedulerException exception)
            {
                // The exception is logged and not rethrown, so the caller is not told that
                // scheduling failed.
                Logger.Error(exception.Message);
            }
        }

        /// <summary>
        /// Unlike ExecuteScheduler, this method rethrows after logging, so callers see every
        /// failure.
        /// </summary>
        private IScheduler GetScheduler()
        {
            try
            {   
                NameValueCollection properties = new NameValueCollection();
                properties[Constants.SchedulerPropertyInstanceName] = ConfigurationManager.AppSettings[Constants.SchedulerInstanceName];
                properties[Constants.SchedulerPropertyProxy] = "true";
                // The address comes from filling SchedulerProxyAddressFormat with the proxy
                // server, port and service name, in that order. A missing app setting is passed as
                // null, which string.Format writes as an empty string.
                properties[Constants.SchedulerPropertyProxyAddress] = string.Format(Constants.SchedulerProxyAddressFormat,
                    ConfigurationManager.AppSettings[Constants.SchedulerProxyServer],
                    ConfigurationManager.AppSettings[Constants.SchedulerProxyPort],
                    ConfigurationManager.AppSettings[Constants.SchedulerServiceName]);

                var schedulerFactory = new StdSchedulerFactory(properties);
                // This blocks on the asynchronous factory call, and GetAwaiter().GetResult()
                // rethrows the original exception rather than an AggregateException.
                return schedulerFactory.GetScheduler().GetAwaiter().GetResult();
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message);
                throw;
            }
        }
    }

    /// <summary>
    /// Invokes method to import flaw as per the specified interval.
    /// </summary>
    public class FlawImportJob : IJob
    {
        private static readonly Logger Logger = new Logger(typeof(FlawImportJob));

        /// <summary>
        /// Both fields are overwritten on each Execute call and are used only within that call.
        /// </summary>
        private FlawSyncManager tfsManager;
        private IDictionary<string, object> settings;
        public FlawImportJob()
        {
        }

        public System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            var dataMap = context.JobDetail.JobDataMap;
            // When the data map is null, settings keeps its earlier value, which is null on a
            // freshly constructed job, and FlawSyncManager receives that value.
            if (dataMap != null)
            {
                //set settings from job dataMap
                settings = new Dictionary<string, object>
                {
                    { Constants.AppSettingAvailable, dataMap.GetString(Constants.AppSettingAvailable) },
                    { Constants.AppSettingsServerUrl, dataMap.GetString(Constants.AppSettingsServerUrl) },
                    { Constants.AppSettingsTeamFoundationProjectCollectionKey, dataMap.GetString(Constants.AppSettingsTeamFoundationProjectCollectionKey) },
                    { Constants.AppSettingsApiCredentialType, dataMap.GetString(Constants.AppSettingsApiCredentialType) },
                    { Constants.AppSettingsPlatformUserNameKey, dataMap.GetString(Constants.AppSettingsPlatformUserNameKey) },
                    { Constants.AppSettingsPlatformPasswordKey, dataMap.GetString(Constants.AppSettingsPlatformPasswordKey) },
                    { Constants.AppSettingsThresholdNumberKey, dataMap.GetString(Constants.AppSettingsThresholdNumberKey) },
                    { Constants.AppSettingsTeamFoundationProjectKey, dataMap.GetString(Constants.AppSettingsTeamFoundationProjectKey) },
                    { Constants.AppSettingsTeamFoundationUserNameKey, dataMap.GetString(Constants.AppSettingsTeamFoundationUserNameKey) },
                    { Constants.AppSettingsTeamFoundationPasswordKey, dataMap.GetString(Constants.AppSettingsTeamFoundationPasswordKey) },
                    { Constants.AppSettingsAllFlawsKey, dataMap.GetString(Constants.AppSettingsAllFlawsKey) },
                    { Constants.AppSettingsFlawsEffectingPolicyKey, dataMap.GetString(Constants.AppSettingsFlawsEffectingPolicyKey) },
                    { Constants.AppSettingsAllUnmitigatedFlawsKey, dataMap.GetString(Constants.AppSettingsAllUnmitigatedFlawsKey) },
                    { Constants.AppSettingsAllUnmitigatedFlawsEffectingPolicyKey, dataMap.GetString(Constants.AppSettingsAllUnmitigatedFlawsEffectingPolicyKey) },
                    { Constants.AppSettingsUserSpecifiedLabels, dataMap.GetString(Constants.AppSettingsUserSpecifiedLabels) },
                    { Constants.AppSettingsAllFlawImport, dataMap.GetString(Constants.AppSettingsAllFlawImport) },
                    { Constants.AppSettingsSchedulerTimeSpan, dataMap.GetString(Constants.AppSettingsSchedulerTimeSpan) },
                    { Constants.AppSettingsImportScheduled, dataMap.GetString(Constants.AppSettingsImportScheduled) }
                };
            }

            // The manager is rebuilt on every firing, so each run uses the settings read from the
            // data map at that moment.
            this.tfsManager = new FlawSyncManager(settings);

            Logger.Info(Resource.ScheduledImportInitiatedMessage);
            // The whole sync runs synchronously on the Quartz worker thread, and an exception from
            // it escapes Execute.
            this.tfsManager.SyncFlaws();
            // The work is already finished by this point, so an already completed task is
            // returned.
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
