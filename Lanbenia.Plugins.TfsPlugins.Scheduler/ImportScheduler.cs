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
        public void ExecuteScheduler(int schedulerOption, IDictionary<string, object> settings)
        {
            string scheduler = string.Empty;
            string message = string.Empty;

            try
            {
                Logger.Info(Resource.FlawImportScheduledMessage);

                // Any option other than 2 or 3, including zero or negative values, falls back to
                // the hourly schedule.
                switch (schedulerOption)
                {
                    case 1: message = Resource.HourlyScheduleFlawImportMessage;
                        // Quartz cron fields are seconds, minutes, hours, day of month, month, day
                        // of week and year; this fires at minute 0 of every hour.
                        scheduler = "0 0 0/1 1/1 * ? *";
                        AddJobDetailsAndSchedule(scheduler, settings);
                        break;
                    case 2: message = Resource.DailyScheduleFlawImportMessage;
                        // This fires once a day at 12:00.
                        scheduler = "0 0 12 1/1 * ? *";
                        AddJobDetailsAndSchedule(scheduler, settings);
                        break;
                    case 3: message = Resource.WeeklyScheduleFlawImportMessage;
                        // This fires once a week, on Sunday at 12:00.
                        scheduler = "0 0 12 ? * SUN *";
                        AddJobDetailsAndSchedule(scheduler, settings);
                        break;
                    default: message = Resource.HourlyScheduleFlawImportMessage;
                        scheduler = "0 0 0/1 1/1 * ? *";
                        AddJobDetailsAndSchedule(scheduler, settings);
                        break;
                }
            }
            catch (SchedulerException exception)
            {
                // Only SchedulerException is caught here; any other exception, including those
                // rethrown by GetScheduler, reaches the caller.
                Logger.Error(exception.Message);
            }
        }

        /// <summary>
        /// Returns a proxy to a remote scheduler instead of an in-process one, so jobs run on the
        /// server named in the app settings.
        /// </summary>
        private IScheduler GetScheduler()
        {
            try
            {   
                NameValueCollection properties = new NameValueCollection();
                properties["quartz.scheduler.instanceName"] = ConfigurationManager.AppSettings["ServerScheduler"];
                properties["quartz.scheduler.proxy"] = "true";
                properties["quartz.scheduler.proxy.address"] = string.Format("tcp://{0}:{1}/{2}",
                    ConfigurationManager.AppSettings["ScheduelProxyServer"],
                    ConfigurationManager.AppSettings["ScheduleProxyPort"],
                    ConfigurationManager.AppSettings["ScheduleServiceName"]);

                var schedulerFactory = new StdSchedulerFactory(properties);
                return schedulerFactory.GetScheduler().GetAwaiter().GetResult();
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message);
                // Rethrows after logging so the caller still sees the failure.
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

        private FlawSyncManager tfsManager;
        private IDictionary<string, object> settings;
        public FlawImportJob()
        {
        }

        public System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            // Quartz creates a new FlawImportJob for each run through the public parameterless
            // constructor, so settings come only from the job's data map and nothing carries over
            // between runs.
            var dataMap = context.JobDetail.JobDataMap;
            if (dataMap != null)
            {
                //set settings from job dataMap
                settings = new Dictionary<string, object>
                {
                    { "SettingsAvailable", dataMap.GetString("SettingsAvailable") },
                    { "ServerUrl", dataMap.GetString("ServerUrl") },
                    { "DefaultProjectCollection", dataMap.GetString("DefaultProjectCollection") },
                    { "ApiCredentialType", dataMap.GetString("ApiCredentialType") },
                    { "PlatformUsername", dataMap.GetString("PlatformUsername") },
                    { "PlatformPassword", dataMap.GetString("PlatformPassword") },
                    { "ThresholdNumber", dataMap.GetString("ThresholdNumber") },
                    { "DefaultProject", dataMap.GetString("DefaultProject") },
                    { "TfsUserName", dataMap.GetString("TfsUserName") },
                    { "TfsPassword", dataMap.GetString("TfsPassword") },
                    { "AllFlaws", dataMap.GetString("AllFlaws") },
                    { "AllFlawsEffectingPolicy", dataMap.GetString("AllFlawsEffectingPolicy") },
                    { "AllUnmitigatedFlaws", dataMap.GetString("AllUnmitigatedFlaws") },
                    { "AllUnmitigatedFlawsEffectingPolicy", dataMap.GetString("AllUnmitigatedFlawsEffectingPolicy") },
                    { "UserSpecifiedLabels", dataMap.GetString("UserSpecifiedLabels") },
                    { "AllFlawImport", dataMap.GetString("AllFlawImport") },
                    { "SchedulerTimeSpan", dataMap.GetString("SchedulerTimeSpan") },
                    { "IsFlawImportScheduled", dataMap.GetString("IsFlawImportScheduled") }
                };
            }

            // If the data map is null, settings stays null here and FlawSyncManager receives null.
            this.tfsManager = new FlawSyncManager(settings);

            Logger.Info(Resource.ScheduledImportInitiatedMessage);
            this.tfsManager.SyncFlaws();
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
