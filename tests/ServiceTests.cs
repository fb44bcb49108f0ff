/*
 * Runs SCMService end to end on the sample repository and sensor files. It starts the service by
 * reflection, waits until the first sample reaches the database and the monthly battery CSV, stops
 * it, and checks for one row per table.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using SCM_Service;
using SCM_Service.function;
using Xunit;
using static Tests.Fixtures;

namespace Tests
{
    public class ServiceTests
    {
        [Fact]
        public void The_started_service_records_a_sample_of_the_sample_notebook()
        {
            UseSampleNotebook();
            // Starting without a database file makes the counts of one below belong to this run.
            DeleteDatabase();
            // The database dates are compared as yyyy/MM/dd text.
            string today = DateTime.Now.ToString("yyyy/MM/dd");
            string csv = NewBatteryLog();

            SCMService service = new SCMService();
            // The host calls the protected OnStart and OnStop.
            typeof(SCMService).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { new string[0] });
            try
            {
                // The sample creates the database first; reading it before then would race that.
                for (int i = 0; i < 60 && (!File.Exists(csv) || cfunction.GetNewDateTimeFormDB("RawData", false) != today); i++)
                {
                    // Up to 60 waits of 500 ms, about 30 seconds, before the asserts run anyway.
                    Thread.Sleep(500);
                }
            }
            finally
            {
                // Stops the service even when the wait throws.
                typeof(SCMService).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, null);
            }

            Assert.Equal(today, cfunction.GetNewDateTimeFormDB("Fan_temp", false));
            Assert.Equal(1, cfunction.QueryToDB(cfunction.DBNAME.ResourceUsage));
            Assert.Equal(1, cfunction.QueryToDB(cfunction.DBNAME.Battery));
            // The last CSV line ends with the design capacity and full charge from the sample
            // files.
            Assert.EndsWith(",53500,50290,,0", File.ReadAllLines(csv).Last());
        }
    }
}
