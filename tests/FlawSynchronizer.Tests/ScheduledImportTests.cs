namespace FlawSynchronizer.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using Lanbenia.Plugins.TfsPlugins.Service;
    using Quartz;
    using Quartz.Impl;
    using Xunit;

    /// <summary>
    /// The scheduled import, handed to a Quartz server that this test exports over remoting on a
    /// loopback port named in its App.config, as the Quartz server stand-in does for the program.
    /// </summary>
    public class ScheduledImportTests
    {
        [Fact]
        public async Task TheImportIsStoredAsACronJobOnTheServerAndImportsWhenItFires()
        {
            using (var sandbox = new Sandbox())
            {
                string port = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Descendants("add")
                    .Single(setting => (string)setting.Attribute("key") == "ScheduleProxyPort").Attribute("value").Value;
                IScheduler server = await new StdSchedulerFactory(new NameValueCollection
                {
                    { "quartz.scheduler.instanceName", "TestQuartzServer" },
                    { "quartz.scheduler.exporter.type", "Quartz.Simpl.RemotingSchedulerExporter, Quartz" },
                    { "quartz.scheduler.exporter.port", port },
                    { "quartz.scheduler.exporter.bindName", "QuartzScheduler" },
                    { "quartz.scheduler.exporter.channelType", "tcp" },
                    { "quartz.scheduler.exporter.rejectRemoteRequests", "true" }
                }).GetScheduler();
                try
                {
                    await server.Start();
                    // In this process the server is also in Quartz's scheduler repository, where
                    // the program's remote proxy would find its name taken.
                    SchedulerRepository.Instance.Remove(server.SchedulerName);
                    ScheduleInADomainOfItsOwn(2, Sandbox.ImportSettings("AllFlaws"));

                    var jobKey = new JobKey("flawImportcronJob", "cronImportGroup");
                    IJobDetail job = await server.GetJobDetail(jobKey);
                    Assert.Equal("tfsadmin", job.JobDataMap.GetString("TfsUserName"));
                    Assert.Equal("True", job.JobDataMap.GetString("AllFlaws"));
                    var trigger = (ICronTrigger)await server.GetTrigger(new TriggerKey("flawImportcrontrigger", "cronImportGroup"));
                    Assert.Equal("0 0 12 1/1 * ? *", trigger.CronExpressionString);

                    await server.TriggerJob(jobKey);
                    var watch = Stopwatch.StartNew();
                    while (sandbox.WorkItemsByFlawLink().Count < 8 && watch.Elapsed < TimeSpan.FromSeconds(30))
                    {
                        await Task.Delay(200);
                    }

                    Assert.Equal(8, sandbox.WorkItemsByFlawLink().Count);

                    ScheduleInADomainOfItsOwn(3, Sandbox.ImportSettings("AllFlaws"));
                    trigger = (ICronTrigger)await server.GetTrigger(new TriggerKey("flawImportcrontrigger", "cronImportGroup"));
                    Assert.Equal("0 0 12 ? * SUN *", trigger.CronExpressionString);
                }
                finally
                {
                    await server.Shutdown(true);
                }
            }
        }

        /// <summary>
        /// Runs the program's scheduling in an AppDomain of its own, as in the program's process:
        /// in a test's AppDomain Mono's System.Web swaps out the configuration system once an
        /// import has HTML-encoded a description, and the App.config's settings are lost.
        /// </summary>
        private static void ScheduleInADomainOfItsOwn(int option, IDictionary<string, object> settings)
        {
            AppDomain domain = AppDomain.CreateDomain("scheduling", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("settings", settings);
                domain.SetData("option", option);
                domain.DoCallBack(() => new OnetimeImportService().ExecuteScheduledImport((int)AppDomain.CurrentDomain.GetData("option"), (IDictionary<string, object>)AppDomain.CurrentDomain.GetData("settings")));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
