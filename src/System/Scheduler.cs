/*
 * Runs a job on a cron trigger through Quartz. Schedule<T> gets a scheduler from the factory,
 * starts it, then registers a job of type T and a cron trigger under one group. Quartz creates T
 * and calls Execute, which forwards to the synchronous Process.
 */
using Quartz;
using Quartz.Impl;
using Server.System;

namespace Server.System
{
    public abstract class Scheduler : IJob
    {
        public async Task Execute(IJobExecutionContext context) => Process();

        public abstract void Process();
    }

    public class Schedule<T> where T : Scheduler
    {
        IScheduler scheduler;
        private StdSchedulerFactory schedulerFactory = new StdSchedulerFactory();
        private string jobName;
        private string group;
        private string triggerName;
        private string cron;
        public Schedule(string jobName, string group, string triggerName, string cron)
        {
            this.jobName = jobName;
            this.group = group;
            this.triggerName = triggerName;
            this.cron = cron;
        }

        public async Task Start()
        {
            scheduler = await schedulerFactory.GetScheduler();
            await scheduler.Start();
            
            IJobDetail job = JobBuilder.Create<T>()
                .WithIdentity(jobName, group)
                .Build();

            ITrigger trigger = TriggerBuilder.Create()
                .WithIdentity(triggerName, group)
                .StartNow()
                .WithCronSchedule(cron)
                .Build();

            await scheduler.ScheduleJob(job, trigger);
        }

        /// <summary>
        /// Call only after Start, because scheduler is assigned only there; Shutdown stops every
        /// job this scheduler runs.
        /// </summary>
        public async Task Stop()
        {
            await scheduler.Shutdown();
        }
    }
}
