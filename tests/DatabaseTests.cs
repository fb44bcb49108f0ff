/*
 * Tests cfunction's database and CSV writers against a database rebuilt before each test. xUnit
 * makes a new class instance for each test, so the constructor's delete-and-create gives every
 * test empty tables. DatabaseFile, DeleteDatabase and NewBatteryLog come from Fixtures.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using SCM_Service.function;
using Xunit;
using static Tests.Fixtures;

namespace Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Taken once from the clock; GetNewDateTimeFormDB is expected to give this day for a table
        /// with no rows, and '/' is the culture's date separator.
        /// </summary>
        private static readonly string Tomorrow = DateTime.Now.AddDays(1).ToString("yyyy/MM/dd");

        public DatabaseTests()
        {
            DeleteDatabase();
            Assert.True(cfunction.CreateAccessDB());
        }

        [Fact]
        public void CreateAccessDB_makes_every_table_and_each_insert_stores_its_row()
        {
            foreach (cfunction.DBNAME db in Enum.GetValues(typeof(cfunction.DBNAME)))
            {
                // QueryToDB gives a table's row count, so every table starts with 0 rows.
                Assert.Equal(0, cfunction.QueryToDB(db));
            }

            Assert.True(cfunction.InsertToDB(cfunction.DBNAME.ResourceUsage, "k1", "12", "24", "3", "55", "1024", "2026/03/07 09:00:00"));
            Assert.True(cfunction.InsertToDB(cfunction.DBNAME.IO, "k1", "svchost", "2048", "2026/03/07 09:00:00"));
            Assert.True(cfunction.InsertStorageInfoToDB(cfunction.DBNAME.Storage, "Disk 0", "NVMe SSD", "SSD", "SCSI\\DISK", "S123", "512", "200", "10", "20", "2026/03/07 09:00:00"));
            Assert.True(cfunction.InsertBatteryInfoToDB(cfunction.DBNAME.Battery, "BAT0", "53500", "50290", "94", "Online", "2026/03/07 09:00:00"));
            Assert.True(cfunction.InsertFan_temp("65", "58", "3000", "2807", "2026/03/07 09:00:00"));
            Assert.True(cfunction.InsertRawData("E16V5IMS.108", "16V5EMS1.108", "(Balanced)", "BAT0", "53500", "50290", "94", "Online", "80",
                "", "", "", "", "", "", "", "", "", "", "", "2026/03/07 09:00:00"));

            Assert.Equal(1, cfunction.QueryToDB(cfunction.DBNAME.ResourceUsage));
            Assert.Equal(1, cfunction.QueryToDB(cfunction.DBNAME.IO));
            Assert.Equal(1, cfunction.QueryToDB(cfunction.DBNAME.Storage));
            Assert.Equal(1, cfunction.QueryToDB(cfunction.DBNAME.Battery));
            // Fan_temp and RawData are checked through their earliest day, which
            // GetNewDateTimeFormDB gives for false.
            Assert.Equal("2026/03/07", cfunction.GetNewDateTimeFormDB("Fan_temp", false));
            Assert.Equal("2026/03/07", cfunction.GetNewDateTimeFormDB("RawData", false));
        }

        [Fact]
        public void GetNewDateTimeFormDB_gives_the_earliest_or_latest_day_and_tomorrow_for_no_rows()
        {
            Assert.Equal(Tomorrow, cfunction.GetNewDateTimeFormDB("Fan_temp", false));

            cfunction.InsertFan_temp("65", "58", "3000", "2807", "2026/03/07 09:00:00");
            // The rows are inserted out of order: false must give the earliest day, 2025/11/20,
            // and true the latest, 2026/03/07.
            cfunction.InsertFan_temp("65", "58", "3000", "2807", "2025/11/20 23:59:59");
            cfunction.InsertFan_temp("65", "58", "3000", "2807", "2026/01/05 10:00:00");

            Assert.Equal("2025/11/20", cfunction.GetNewDateTimeFormDB("Fan_temp", false));
            Assert.Equal("2026/03/07", cfunction.GetNewDateTimeFormDB("Fan_temp", true));
        }

        [Fact]
        public void InsertDriverVerToDB_stores_a_driver_once()
        {
            Driver audio = new Driver { DisplayName = "Audio Driver", DisplayVersion = "6.0.9", InstallDate = "20260101" };
            Driver wifi = new Driver { DisplayName = "Wireless Driver", DisplayVersion = "22.1", InstallDate = "20260102" };

            // audio appears twice in one call but is stored once.
            Assert.True(cfunction.InsertDriverVerToDB(new ObservableCollection<Driver> { audio, wifi, audio }, "2026/03/07 09:00:00"));
            // audio is not added again, while the same name with a new version counts as a new
            // driver: 2 rows from the first call plus 1 gives 3.
            Assert.True(cfunction.InsertDriverVerToDB(new ObservableCollection<Driver> { audio, new Driver { DisplayName = "Audio Driver", DisplayVersion = "6.1.0" } }, "2026/03/08 09:00:00"));

            Assert.Equal(3, cfunction.QueryToDB(cfunction.DBNAME.DriverUtility));
        }

        [Fact]
        public void A_damaged_file_is_deleted_by_the_next_call_that_opens_it()
        {
            // A file that exists but holds no database.
            File.WriteAllText(DatabaseFile, "not a database, but a damaged file of some length");

            // The insert returns false instead of throwing, and the damaged file is deleted, so
            // the next CreateAccessDB starts over.
            Assert.False(cfunction.InsertFan_temp("65", "58", "3000", "2807", "2026/03/07 09:00:00"));
            Assert.False(File.Exists(DatabaseFile));

            Assert.True(cfunction.CreateAccessDB());
            Assert.Equal(0, cfunction.QueryToDB(cfunction.DBNAME.Battery));
        }

        [Fact]
        public void InsertBatteryInfoToCSVFile_writes_the_header_once_then_a_row_a_call()
        {
            string file = NewBatteryLog();

            Assert.True(cfunction.InsertBatteryInfoToCSVFile("2026/03/07 09:00:00", "53500", "50290", "Online", "80"));
            Assert.True(cfunction.InsertBatteryInfoToCSVFile("2026/03/07 09:01:00", "53500", "50290", "Offline", "79"));

            // The header comes once and first, and each row joins its fields with commas in
            // argument order: time, designed, full, AC/DC, life percent.
            Assert.Equal(new[] { "LogTime,DesignedCapacity,FullChargedCapacity,AC/DC,LifePercent",
                "2026/03/07 09:00:00,53500,50290,Online,80", "2026/03/07 09:01:00,53500,50290,Offline,79" }, File.ReadAllLines(file));
        }
    }
}
