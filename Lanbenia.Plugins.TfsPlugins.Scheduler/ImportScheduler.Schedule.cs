using Quartz;
using System.Collections.Generic;
using Lanbenia.Plugins.TfsPlugins.Common;

namespace Lanbenia.Plugins.TfsPlugins.Scheduler
{
    /// <summary>
    /// Stores the flaw import job and its cron trigger on the remote scheduler.
    /// </summary>
    public partial class ImportScheduler
    {
        /// <summary>
        /// Schedules the flaw import job on the given cron expression with the settings in its
        /// data map. An earlier schedule of the same job is replaced.
        /// </summary>
        private void AddJobDetailsAndSchedule(string cronExpression, IDictionary<string, object> settings)
        {
            IScheduler scheduler = GetScheduler();
            JobDataMap dataMap = new JobDataMap();
            foreach (KeyValuePair<string, object> setting in settings)
            {
                dataMap.Put(setting.Key, setting.Value == null ? string.Empty : setting.Value.ToString());
            }

            IJobDetail job = JobBuilder.Create<FlawImportJob>()
                .WithIdentity(Constants.FlawImportJobName, Constants.FlawImportJobGroup)
                .UsingJobData(dataMap)
                .Build();
            ITrigger trigger = TriggerBuilder.Create()
                .WithIdentity(Constants.FlawImportTriggerName, Constants.FlawImportJobGroup)
                .WithCronSchedule(cronExpression)
                .Build();
            scheduler.ScheduleJob(job, new[] { trigger }, true).GetAwaiter().GetResult();
        }
    }
}
