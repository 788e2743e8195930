/*
 * Starts the alerts service through its non-public OnStart on an empty database and waits until
 * the start pass logs that the start timer stopped. An in-memory NLog target captures the messages
 * so the test can check their order and milestones. Afterwards the service's timers, found by
 * reflection, are disposed and logging is reset.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using NLog;
using NLog.Config;
using NLog.Targets;
using SMART.AlertsService;
using Xunit;

namespace SMART.Tests
{
    public class ServiceStartTests
    {
        [Fact]
        public void OnStartLogsAndRunsTheStartPassOnAnEmptyDatabase()
        {
            TestDb.Reset();
            // A layout of just the message makes each Logs entry the bare text, so the
            // exact-string asserts can match it.
            var log = new MemoryTarget { Layout = "${message}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(log);
            LogManager.Configuration = config;
            var service = new Service1();
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // OnStart is not public, so it is reached by reflection and given an empty argument
            // array.
            typeof(Service1).GetMethod("OnStart", flags).Invoke(service, new object[] { new string[0] });
            try
            {
                // The start pass runs apart from the calling thread, so this polls every 200 ms
                // with a five-minute deadline instead of waiting forever.
                var until = DateTime.Now.AddMinutes(5);
                while (!log.Logs.Contains("Start Timer Stopped") && DateTime.Now < until) Thread.Sleep(200);
            }
            finally
            {
                // Disposing every Timers.Timer field stops further ticks after the test; the null
                // check covers timers never created.
                foreach (var field in typeof(Service1).GetFields(flags).Where(f => f.FieldType == typeof(System.Timers.Timer)))
                    ((System.Timers.Timer)field.GetValue(service))?.Dispose();
                LogManager.Configuration = null;
            }
            // The start message must be the very first entry, ahead of the pass's own messages.
            Assert.Equal("Service Started", log.Logs.First());
            Assert.Contains("Finished generating issues.", log.Logs);
            Assert.Contains("Finished generating alerts.", log.Logs);
            Assert.Contains("Start Timer Stopped", log.Logs);
        }
    }
}
