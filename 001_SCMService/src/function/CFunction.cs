/*
 * Keeps a password-protected Access database file in the application settings folder, and gathers
 * machine data from WMI and powercfg. CreateAccessDB must run first: it builds the file and its
 * tables with ADOX. Each table's column order matches the positional '?' parameters that the
 * matching insert method supplies through AddParameters. Every database method opens its own OleDb
 * connection. When that open fails, the method deletes the database file and returns false, zero
 * or tomorrow's date, and a later CreateAccessDB call builds a fresh file; GetNewDateTimeFormDB
 * calls CreateAccessDB itself. The WMI getters return a default string for the failures they
 * catch.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using ADOX;
using SCM_Service.Libraries;

namespace SCM_Service.function
{
    class cfunction
    {
        /// <summary>
        /// Points the Jet 4.0 provider at the settings folder plus the database name, with the
        /// password from DataBasePassword. The insert and query methods use this same string, and
        /// so do ADOX and ADO in CreateAccessDB.
        /// </summary>
        static internal string OleDbConnectionString
        {
            get { return "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME + ";Jet OLEDB:Database password=" + DataBasePassword; }
        }

        /// <summary>
        /// Used only inside OleDbConnectionString, so ADOX creates the file and OleDb later opens
        /// it with the same password.
        /// </summary>
        static internal string DataBasePassword
        {
            get { return "DATABASE_PASSWORD_PLACEHOLDER"; }
        }

        //--------------------------------------

        /// <summary>
        /// Database
        /// </summary>
        public enum DBNAME
        {
            /// <summary>
            /// Each member name is used directly as a table name in SQL, through db.ToString().
            /// CreateAccessDB creates a table for each, beside Fan_temp and RawData.
            /// </summary>
            ResourceUsage,
            CPU,
            GPU,
            MEMORY,
            IO,
            DriverUtility,
            Storage,
            Battery
        }

        //--------------------------------------
        private static void AddParameters(OleDbCommand cmd, params object[] values)
        {
            foreach (object value in values)
            {
                cmd.Parameters.AddWithValue("?", value ?? "");
            }
        }


        //--------------------------------------
        public static bool CreateAccessDB()
        {
            try
            {
                // Only a newly created folder gets the extra rule: the built-in Users group is
                // allowed Modify. A folder that already exists keeps its access rules unchanged.
                if (!Directory.Exists(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__))
                {
                    DirectoryInfo DI = Directory.CreateDirectory(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__);
                    SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                    bool modified;
                    DirectorySecurity directorySecurity = DI.GetAccessControl();
                    AccessRule accessRule = new FileSystemAccessRule(sid, FileSystemRights.Modify, AccessControlType.Allow);
                    directorySecurity.ModifyAccessRule(AccessControlModification.Add, accessRule, out modified);
                    DI.SetAccessControl(directorySecurity);
                }
            }
            catch
            {
            }


            bool bReturn = false;
            // An existing file counts as success without any check that its tables are present.
            if (File.Exists(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME))
            {
                bReturn = true;//file exists ! ! !
            }
            else
            {
                Libraries.FileProcess.CreateAppDataFolders(true);

                Catalog cat;
                cat = new Catalog();
                // Creates the empty Jet file. An error here is ignored, but the Open call after it
                // is outside any try, so a file that cannot be opened makes this method throw
                // instead of returning false.
                try
                {
                    cat.Create(OleDbConnectionString);
                }
                catch
                {
                }
                ADODB.Connection con;
                con = new ADODB.Connection();
                // -1 is ADO's unspecified-options value. The catalog must have this open
                // connection before tables can be appended.
                con.Open(OleDbConnectionString, null, null, -1);
                cat.ActiveConnection = con;

                try
                {
                    Table tab;

                    tab = new Table();
                    tab.Name = "DriverUtility";
                    tab.Columns.Append("DateTime", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("Name", DataTypeEnum.adVarWChar, 150);
                    tab.Columns.Append("Version", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("InstallDate", DataTypeEnum.adVarWChar, 50);
                    // Appending the table creates it in the file. If any later table fails, the
                    // file is deleted and bReturn remains false.
                    cat.Tables.Append(tab);
                    tab = null;


                    tab = new Table();
                    tab.Name = "Fan_temp";
                    tab.Columns.Append("DateTime", DataTypeEnum.adVarWChar, 50);
                    // Unlike the other tables, the four readings here are doubles, not text.
                    tab.Columns.Append("CpuTemperature", DataTypeEnum.adDouble, 50);
                    tab.Columns.Append("GpuTemperature", DataTypeEnum.adDouble, 50);
                    tab.Columns.Append("CpuFanSpeed", DataTypeEnum.adDouble, 50);
                    tab.Columns.Append("GpuFanSpeed", DataTypeEnum.adDouble, 50);
                    cat.Tables.Append(tab);
                    tab = null;


                    tab = new Table();
                    tab.Name = "RawData";
                    tab.Columns.Append("DateTime", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("BIOS", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("EC", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("Power_schmem", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("Battery_ID", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("Battery_DesignedCapacity", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("Battery_FullChargedCapacity", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("Battery_HealthDegree", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("Battery_PowerLineStatus", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("Battery_LifePercent", DataTypeEnum.adVarWChar, 50);
                    // adLongVarWChar makes a memo column, used where the size exceeds the
                    // 255-character limit of a Jet text column. The 500-character storage columns
                    // are an example.
                    tab.Columns.Append("Display_DeviceName", DataTypeEnum.adLongVarWChar, 250);
                    tab.Columns.Append("Display_Resolution", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("Display_RefreshRate", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("Display_DPI", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("Display_Brightness", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("Display_Gamma", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("Storage_1", DataTypeEnum.adLongVarWChar, 500);
                    tab.Columns.Append("Storage_2", DataTypeEnum.adLongVarWChar, 500);
                    tab.Columns.Append("Storage_3", DataTypeEnum.adLongVarWChar, 500);
                    tab.Columns.Append("Storage_4", DataTypeEnum.adLongVarWChar, 500);
                    tab.Columns.Append("Storage_5", DataTypeEnum.adLongVarWChar, 500);

                    // RawData's column order, DateTime then BIOS through Storage_5, is the order
                    // InsertRawData passes its parameters in.
                    cat.Tables.Append(tab);
                    tab = null;


                    tab = new Table();
                    // Eight columns for the eight-column InsertToDB; Reserved takes the '' it
                    // writes.
                    tab.Name = "ResourceUsage";
                    tab.Columns.Append("PrimaryKey", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("CPU", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("GPU", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("DISK", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("MEMORY", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("NETWORK", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("Reserved", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("DateTime", DataTypeEnum.adVarWChar, 50);
                    cat.Tables.Append(tab);
                    tab = null;


                    // The per-process tables, in the column order of the four-column InsertToDB.
                    foreach (string name in new[] { "CPU", "GPU", "MEMORY", "IO" })
                    {
                        tab = new Table();
                        tab.Name = name;
                        tab.Columns.Append("PrimaryKey", DataTypeEnum.adVarWChar, 50);
                        tab.Columns.Append("Process_Name", DataTypeEnum.adVarWChar, 250);
                        tab.Columns.Append("Usage", DataTypeEnum.adVarWChar, 50);
                        tab.Columns.Append("DateTime", DataTypeEnum.adVarWChar, 50);
                        cat.Tables.Append(tab);
                        tab = null;
                    }


                    tab = new Table();
                    // Column order of InsertStorageInfoToDB, with DateTime last.
                    tab.Name = "Storage";
                    tab.Columns.Append("Name", DataTypeEnum.adVarWChar, 250);
                    tab.Columns.Append("Model", DataTypeEnum.adVarWChar, 250);
                    tab.Columns.Append("Type", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("PnPId", DataTypeEnum.adVarWChar, 250);
                    tab.Columns.Append("Serial", DataTypeEnum.adVarWChar, 100);
                    tab.Columns.Append("Size", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("FreeSpace", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("PowerCycleCount", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("LoadCycleCount", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("DateTime", DataTypeEnum.adVarWChar, 50);
                    cat.Tables.Append(tab);
                    tab = null;


                    tab = new Table();
                    // Column order of InsertBatteryInfoToDB, with DateTime last.
                    tab.Name = "Battery";
                    tab.Columns.Append("ID", DataTypeEnum.adVarWChar, 100);
                    tab.Columns.Append("DesignedCapacity", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("FullChargedCapacity", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("HealthDegree", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("PowerLineStatus", DataTypeEnum.adVarWChar, 50);
                    tab.Columns.Append("DateTime", DataTypeEnum.adVarWChar, 50);
                    cat.Tables.Append(tab);
                    tab = null;
                    // Closing the ADO connection releases the file before the OleDb connections of
                    // the other methods open it.
                    cat = null;
                    con.Close();
                    con = null;

                    bReturn = true;

                }
                catch
                {
                    // A file with tables missing is deleted, so that the next call builds it again.
                    try
                    {
                        // Close and Delete share one try, so if Close throws, the file is not
                        // deleted and stays with only some of its tables.
                        con.Close();
                        File.Delete(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME);
                    }
                    catch
                    {
                    }
                }

            }

            // True only if the file already existed or every table was appended.
            return bReturn;
        }//create Access DataBase


        //--------------------------------------
        public static bool InsertFan_temp(string CpuTemperature, string GpuTemperature, string CpuFanSpeed, string GpuFanSpeed, string DATETIME)
        {
            bool bReturn = false;

            try
            {
                string sql = "INSERT INTO Fan_temp VALUES (?,?,?,?,?)";
                using (OleDbConnection connection = new OleDbConnection(OleDbConnectionString))
                {
                    OleDbCommand cmd = new OleDbCommand(sql, connection);
                    AddParameters(cmd, DATETIME, CpuTemperature, GpuTemperature, CpuFanSpeed, GpuFanSpeed);
                    try
                    {
                        // An open failure deletes the database file, so that the next
                        // CreateAccessDB call builds it again. The method then returns false; the
                        // using block still disposes the connection on that early return.
                        connection.Open();
                    }
                    catch
                    {
                        try
                        {
                            if (File.Exists(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME))
                            {
                                File.Delete(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME);
                            }
                            return bReturn;
                        }
                        catch
                        {
                            return bReturn;
                        }
                    }
                    // Errors from the insert reach the outer catch and also give false, but they
                    // leave the file in place.
                    cmd.ExecuteNonQuery();
                    connection.Close();
                    bReturn = true;
                }

            }
            catch (System.Exception ex)
            {


            }

            // False means either the file could not be opened and was removed, or the insert
            // failed.
            return bReturn;

        }//for Fan_temp

        //--------------------------------------
        public static bool InsertRawData(string BIOS, string EC, string Power_schmem, string Battery_ID, string Battery_DesignedCapacity, string Battery_FullChargedCapacity, string Battery_HealthDegree, string Battery_PowerLineStatus, string Battery_LifePercent
            , string Display_DeviceName, string Display_Resolution, string Display_RefreshRate, string Display_DPI, string Display_Brightness, string Display_Gamma, string Storage_1, string Storage_2, string Storage_3, string Storage_4, string Storage_5, string DATETIME)
        {
            bool bReturn = false;

            try
            {
                // The split literal joins to exactly twenty-one markers, which is RawData's column
                // count.
                string sql = "INSERT INTO RawData VALUES (?,?,?,?," +
                    "?,?,?,?,?,?," +
                    "?,?,?,?,?,?,?,?,?,?,?" +
                    ")";

                using (OleDbConnection connection = new OleDbConnection(OleDbConnectionString))
                {
                    OleDbCommand cmd = new OleDbCommand(sql, connection);
                    AddParameters(cmd, DATETIME, BIOS, EC, Power_schmem,
                        Battery_ID, Battery_DesignedCapacity, Battery_FullChargedCapacity, Battery_HealthDegree, Battery_PowerLineStatus, Battery_LifePercent,
                        Display_DeviceName, Display_Resolution, Display_RefreshRate, Display_DPI, Display_Brightness, Display_Gamma, Storage_1, Storage_2, Storage_3, Storage_4, Storage_5);
                    try
                    {
                        connection.Open();
                    }
                    catch
                    {
                        try
                        {
                            // Same recovery as the other inserts: on an open failure the file is
                            // deleted and the method returns false.
                            if (File.Exists(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME))
                            {
                                File.Delete(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME);
                            }
                            return bReturn;
                        }
                        catch
                        {
                            return bReturn;
                        }
                    }
                    cmd.ExecuteNonQuery();
                    connection.Close();
                    bReturn = true;
                }

            }
            catch (System.Exception ex)
            {


            }

            return bReturn;

        }//for Raw data 

        //--------------------------------------
        public static int QueryToDB(DBNAME db)
        {
            int iCount = 0;

            // The table name comes from the enum member's name, so only names defined in DBNAME
            // reach the SQL.
            string sq = @"SELECT COUNT(*) FROM " + db.ToString();

            using (OleDbConnection connection = new OleDbConnection(OleDbConnectionString))
            {
                OleDbCommand select_cmd = new OleDbCommand(sq, connection);
                try
                {
                    connection.Open();
                }
                catch
                {
                    try
                    {
                        if (File.Exists(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME))
                        {
                            File.Delete(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME);
                        }
                        return iCount;
                    }
                    catch
                    {
                        return iCount;
                    }
                }
                // ExecuteScalar is outside any try, so a missing table or another SQL error throws
                // to the caller. The cast expects the count as an int.
                iCount = (int)select_cmd.ExecuteScalar();
                connection.Close();
            }

            return iCount;
        }

        //---------------------------------------
        public static string GetNewDateTimeFormDB(string str_DBName, bool bool_desc)
        {
            string str_return_Date;
            // Today's date is only the starting value; every path either replaces it with the
            // query result or returns tomorrow.
            DateTime _dateTime = DateTime.Now;
            str_return_Date = _dateTime.ToString("yyyy/MM/dd");

            // In Access FORMAT, mm is the month, so the grouped text matches .NET's yyyy/MM/dd.
            // Zero-padded year/month/day strings sort in the same order as the days they name, so
            // TOP 1 gives the first or last day.
            string sq = "SELECT " +
            "TOP 1 TRIM(FORMAT(Datetime,'yyyy/mm/dd')) " +
            "FROM " +
            str_DBName + " " +
            "GROUP BY " +
            "TRIM(FORMAT(Datetime,'yyyy/mm/dd')) " +
            "ORDER BY " +
            "TRIM(FORMAT(Datetime,'yyyy/mm/dd'))" + (bool_desc ? " DESC" : "") + "";

            try
            {
                using (OleDbConnection connection = new OleDbConnection(OleDbConnectionString))
                {
                    OleDbCommand select_cmd = new OleDbCommand(sq, connection);

                    try
                    {
                        connection.Open();
                    }
                    catch
                    {
                        // An unopenable file is deleted and rebuilt right away. The method then
                        // returns tomorrow's date, since the new file holds no rows.
                        try
                        {
                            if (File.Exists(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME))
                            {
                                File.Delete(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME);
                            }
                            cfunction.CreateAccessDB();

                            _dateTime = DateTime.Now;
                            _dateTime = _dateTime.AddDays(1);
                            return _dateTime.ToString("yyyy/MM/dd");
                        }
                        catch
                        {

                        }
                    }


                    // On an empty table ExecuteScalar returns null, and ToString then throws. So
                    // an empty table also produces tomorrow's date through the catch below.
                    str_return_Date = select_cmd.ExecuteScalar().ToString();

                    connection.Close();
                }
            }
            catch (System.Exception)
            {
                _dateTime = DateTime.Now;
                _dateTime = _dateTime.AddDays(1);
                str_return_Date = _dateTime.ToString("yyyy/MM/dd");
            }

            return str_return_Date;
        }

        //---------------------------------------
        public static bool InsertToDB(DBNAME db, string PrimaryKey, string CPU, string GPU, string DISK, string MEMORY, string NETWORK, string DATETIME)
        {
            bool bReturn = false;

            // Seven markers plus the literal '' fill eight columns. The '' lands in the seventh
            // column, Reserved, and DATETIME fills the last.
            string sql = @"INSERT INTO " + db.ToString() + " VALUES (?,?,?,?,?,?,'',?)";

            using (OleDbConnection connection = new OleDbConnection(OleDbConnectionString))
            {
                OleDbCommand cmd = new OleDbCommand(sql, connection);
                AddParameters(cmd, PrimaryKey, CPU, GPU, DISK, MEMORY, NETWORK, DATETIME);
                // This overload has no outer try. The open failure is handled here, but exceptions
                // from ExecuteNonQuery reach the caller instead of returning false.
                try
                {
                    connection.Open();
                }
                catch
                {
                    try
                    {
                        if (File.Exists(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME))
                        {
                            File.Delete(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME);
                        }
                        return bReturn;
                    }
                    catch
                    {
                        return bReturn;
                    }
                }
                cmd.ExecuteNonQuery();
                connection.Close();
                bReturn = true;
            }

            return bReturn;

        }//for Database

        //---------------------------------------
        public static bool InsertToDB(DBNAME db, string PrimaryKey, string Process_Name, string _Usage, string DATETIME)
        {
            bool bReturn = false;

            try
            {

                // The table name comes from db, so a DBNAME value whose table has a different
                // column count makes the insert fail. The outer catch turns that into false.
                string sql = @"INSERT INTO " + db.ToString() + " VALUES (?,?,?,?)";

                using (OleDbConnection connection = new OleDbConnection(OleDbConnectionString))
                {
                    OleDbCommand cmd = new OleDbCommand(sql, connection);
                    AddParameters(cmd, PrimaryKey, Process_Name, _Usage, DATETIME);
                    try
                    {
                        connection.Open();
                    }
                    catch
                    {
                        try
                        {
                            if (File.Exists(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME))
                            {
                                File.Delete(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME);
                            }
                            return bReturn;
                        }
                        catch
                        {
                            return bReturn;
                        }
                    }
                    cmd.ExecuteNonQuery();
                    connection.Close();
                    bReturn = true;
                }

            }
            catch (System.Exception ex)
            {


            }

            return bReturn;

        }//for Database

        //---------------------------------------
        public static bool InsertStorageInfoToDB(DBNAME db, string Name, string Model, string Type, string PnPId, string Serial, string Size, string FreeSpace, string PowerCycleCount, string LoadCycleCount, string DATETIME)
        {
            bool bReturn = false;
            try
            {
                // Ten markers for the ten Storage columns; all values are stored as text.
                string sql = @"INSERT INTO " + db.ToString() + " VALUES (?,?,?,?,?,?,?,?,?,?)";

                using (OleDbConnection connection = new OleDbConnection(OleDbConnectionString))
                {
                    OleDbCommand cmd = new OleDbCommand(sql, connection);
                    AddParameters(cmd, Name, Model, Type, PnPId, Serial, Size, FreeSpace, PowerCycleCount, LoadCycleCount, DATETIME);
                    try
                    {
                        connection.Open();
                    }
                    catch
                    {
                        try
                        {
                            if (File.Exists(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME))
                            {
                                File.Delete(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME);
                            }
                            return bReturn;
                        }
                        catch
                        {
                            return bReturn;
                        }
                    }
                    cmd.ExecuteNonQuery();
                    connection.Close();
                    bReturn = true;
                }
            }
            catch (System.Exception ex)
            {
            }  
            return bReturn;
        }//for Database

        //---------------------------------------

        public static bool InsertBatteryInfoToDB(DBNAME db, string ID, string DesignedCapacity, string FullChargedCapacity, string HealthDegree, string PowerLineStatus, string DATETIME)
        {
            bool bReturn = false;
            try
            {
                // Six markers, one per Battery column.
                string sql = @"INSERT INTO " + db.ToString() + " VALUES (?,?,?,?,?,?)";

                using (OleDbConnection connection = new OleDbConnection(OleDbConnectionString))
                {
                    OleDbCommand cmd = new OleDbCommand(sql, connection);
                    AddParameters(cmd, ID, DesignedCapacity, FullChargedCapacity, HealthDegree, PowerLineStatus, DATETIME);
                    try
                    {
                        connection.Open();
                    }
                    catch
                    {
                        try
                        {
                            if (File.Exists(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME))
                            {
                                File.Delete(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME);
                            }
                            return bReturn;
                        }
                        catch
                        {
                            return bReturn;
                        }
                    }
                    cmd.ExecuteNonQuery();
                    connection.Close();
                    bReturn = true;
                }
            }
            catch (System.Exception ex)
            {
            }
            return bReturn;
        }//for Database

        //--------------------------------------
        public static bool InsertBatteryInfoToCSVFile(string LogTime, string DesignedCapacity, string FullChargedCapacity, string ACDC, string LifePercent)
        {
            bool bReturn = false;
            try
            {
                Libraries.FileProcess.CreateFolder(Libraries.Constants.__FOLDER_PATH_AI_BATTERY__);
                // The month is not zero-padded: months one to nine add a single digit after the
                // year, and months ten to twelve add two.
                string _filenameandpath = Libraries.Constants.__FOLDER_PATH_AI_BATTERY__ + "\\" + DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + "_log.csv";

                string str = "";
                // The header is written only when the file does not exist yet, so it appears once
                // per monthly file as the first line.
                if (!System.IO.File.Exists(_filenameandpath))
                {
                    str = "LogTime,DesignedCapacity,FullChargedCapacity,AC/DC,LifePercent\n";
                }

                //create write string
                str = str + LogTime + "," +
                            DesignedCapacity + "," +
                            FullChargedCapacity + "," +
                            ACDC + "," +
                            LifePercent + "\n";

                //write to file.
                using (System.IO.StreamWriter file1 = new System.IO.StreamWriter(_filenameandpath, true, System.Text.Encoding.Default))
                {
                    file1.Write(str);
                }
                bReturn = true;
            }
            catch (System.Exception ex)
            {
            }
            return bReturn;
        }//for  **.csv







        //--------------------------------------
        public static bool InsertDriverVerToDB(ObservableCollection<Driver> DrvLst_InReg, string DATETIME)
        {

            bool bReturn = false;

            try
            {
                using (OleDbConnection connection = new OleDbConnection(OleDbConnectionString))
                {
                    try
                    {
                        connection.Open();
                    }
                    catch
                    {
                        try
                        {
                            if (File.Exists(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME))
                            {
                                File.Delete(Libraries.Constants.__FOLDER_PATH_TO_APPLICATION_SETTINGS__ + "\\" + Libraries.Constants.__DB_NAME);
                            }
                            return bReturn;
                        }
                        catch
                        {
                            return bReturn;
                        }
                    }



                    // One connection serves every check and insert. If one step throws, the rows
                    // already inserted stay and the method returns false.
                    for (int i = 0; i < DrvLst_InReg.Count; i++)
                    {
                        string sq = "SELECT * FROM [DriverUtility] WHERE Name = ? AND Version = ?";
                        OleDbCommand select_cmd = new OleDbCommand(sq, connection);
                        AddParameters(select_cmd, DrvLst_InReg[i].DisplayName, DrvLst_InReg[i].DisplayVersion);
                        // ExecuteScalar gives the first column of the first matching row, or null
                        // when nothing matches. Only null leads to an insert.
                        object ob1 = select_cmd.ExecuteScalar();

                        // A pair repeated within the list is inserted once: its first insert is
                        // visible to the later check on the same connection.
                        if (ob1 == null)
                        {
                            string sql = "INSERT INTO [DriverUtility] VALUES (?, ?, ?, ?)";
                            OleDbCommand cmd = new OleDbCommand(sql, connection);
                            // The DriverUtility column order is DateTime, Name, Version,
                            // InstallDate. So DATETIME goes first and the driver's own InstallDate
                            // goes last.
                            AddParameters(cmd, DATETIME, DrvLst_InReg[i].DisplayName, DrvLst_InReg[i].DisplayVersion, DrvLst_InReg[i].InstallDate);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    connection.Close();
                    bReturn = true;
                }
            }
            catch (System.Exception ex)
            {
            }

            return bReturn;
        }


        //---------------------
        public static string GetMarketingName()
        {
            string sReturn = "";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2",
                      "SELECT * FROM Win32_ComputerSystemProduct"))
                {
                    //向ManagementObjectCollection传递WMI类名
                    foreach (ManagementBaseObject MBO in searcher.Get())
                    {
                        sReturn = Convert.ToString(MBO["Name"]);
                        // Only the first instance is read.
                        break;
                    }
                }
            }
            catch
            {

            }
            return sReturn;
        }

        //---------------------
        public static string GetPowerSchmem()
        {
            Process ExeProcess = new Process();
            ExeProcess.StartInfo.UseShellExecute = false;
            ExeProcess.StartInfo.RedirectStandardInput = true;//是否重新定向輸出流
            ExeProcess.StartInfo.RedirectStandardOutput = true;
            ExeProcess.StartInfo.RedirectStandardError = true;
            ExeProcess.StartInfo.CreateNoWindow = true;//不顯示執行介面
            ExeProcess.StartInfo.FileName = "powercfg.exe";
            ExeProcess.StartInfo.Arguments = "/getactivescheme";
            // Nothing here catches a failure to start the process, so it throws to the caller.
            ExeProcess.Start();

            String[] Res;
            // Output is read to the end before WaitForExit. Waiting first could block if the child
            // filled the redirected output pipe.
            string output = ExeProcess.StandardOutput.ReadToEnd();
            Res = output.Split(' ');
            // Split uses single spaces only; output with no space is returned whole.
            String sPowerSchmem = Res[Res.Length - 1];

            ExeProcess.WaitForExit();
            ExeProcess.Close();

            return sPowerSchmem;
        }

        //---------------------
        public static string GetECVersion()
        {
            String sReturn = "";
            try
            {
                using (ManagementObjectSearcher psWmiDataSearcher = new ManagementObjectSearcher(@"root\WMI",
                        "SELECT Software FROM PELRAVEL_Software"))
                {
                    int j = 0;
                    foreach (ManagementObject oWmiDataObject in psWmiDataSearcher.Get())
                    {
                        // j counts every instance returned, not only the ones used. For example,
                        // 10 instances give the characters of instances 6 to 9, four in all, and 6
                        // or fewer give "".
                        if (j >= 6 && j <= 33)
                        {
                            sReturn += Convert.ToChar(oWmiDataObject["Software"]).ToString();
                        }
                        j++;
                    }//for
                    Libraries.Helpers.ShowDebug("EC version = " + sReturn, false);
                }//using
            }
            catch (ManagementException oEx)
            {
                Libraries.Helpers.ShowDebug("An error occurred while querying for WMI data: " + oEx.Message, false);
                sReturn = "N/A";
            }
            return sReturn;
        }


        //---------------------
        public static string GetBiosVersion()
        {
            String sReturn = "";
            try
            {
                using (ManagementObjectSearcher psWmiDataSearcher = new ManagementObjectSearcher(@"root\CIMV2",
                        "SELECT * FROM Win32_BIOS"))
                {
                    // There is no break here, unlike GetMarketingName, so with several instances
                    // the last one's value is kept. With none, "" is returned.
                    foreach (ManagementBaseObject oWmiDataObject in psWmiDataSearcher.Get())
                    {
                        sReturn = Convert.ToString(oWmiDataObject["SMBIOSBIOSVersion"]);
                    }
                }
            }
            catch (ManagementException oEx)
            {
                Libraries.Helpers.ShowDebug("An error occurred while querying for WMI data: " + oEx.Message, false);
                sReturn = "N/A";
            }
            return sReturn;
        }






        //---------------------
        public static string GetProductInfo()
        {
            // "FFFFFFFF" remains when the query throws or returns no instance. A null
            // IdentifyingNumber becomes "" instead.
            string sReturn = "FFFFFFFF";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2",
                      "SELECT * FROM Win32_ComputerSystemProduct"))
                {
                    //向ManagementObjectCollection传递WMI类名
                    foreach (ManagementBaseObject MBO in searcher.Get())
                    {
                        sReturn = Convert.ToString(MBO["IdentifyingNumber"]);
                        break;
                    }
                }
            }
            catch
            {

            }
            return sReturn;
        }


    }////////////////end for class




}
