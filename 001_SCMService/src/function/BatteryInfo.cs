/*
 * Fills a BatteryInfoList for the battery that WMI reports. ID and designed capacity come from
 * BatteryStaticData and full-charge capacity from BatteryFullChargedCapacity, both in the root\WMI
 * namespace. A health degree is derived from those two capacities, and the AC line status comes
 * from Windows Forms. Any failure returns whatever was filled in up to that point.
 */
using System;
using System.Management;
using System.Windows.Forms;

namespace SCM_Service.function
{

    public class BatteryInfo
    {
        /// <summary>
        /// 取得電池資訊
        /// BatteryStaticData BatteryFullChargedCapacity
        /// </summary>
        public static BatteryInfoList GetBatteryInfo()
        {
            BatteryInfoList batteryInfo = new BatteryInfoList();

            try
            {
                // With several batteries, each loop keeps only the values of the last instance it
                // sees.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\WMI", "SELECT UniqueID,DesignedCapacity FROM BatteryStaticData"))
                {
                    foreach (ManagementObject obj1 in searcher.Get())
                    {
                        batteryInfo.ID = obj1["UniqueID"].ToString();
                        batteryInfo.DesignedCapacity = Convert.ToInt32(obj1["DesignedCapacity"].ToString());
                    }
                }

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\WMI", "SELECT FullChargedCapacity FROM BatteryFullChargedCapacity"))
                {
                    foreach (ManagementObject obj1 in searcher.Get())
                    {
                        batteryInfo.FullChargedCapacity = Convert.ToInt32(obj1["FullChargedCapacity"].ToString());
                    }
                }

                // Both capacities must be positive, which rules out a division by zero. Otherwise
                // HealthDegree keeps the value the new object gave it.
                if (batteryInfo.DesignedCapacity > 0 && batteryInfo.FullChargedCapacity > 0)
                {
                    batteryInfo.HealthDegree = (int)Math.Round(batteryInfo.FullChargedCapacity / batteryInfo.DesignedCapacity * 100);
                }

                // Read after both WMI queries, so a WMI failure leaves PowerLineStatus unset too.
                PowerStatus systemPowerStatus = SystemInformation.PowerStatus;
                batteryInfo.PowerLineStatus = systemPowerStatus.PowerLineStatus.ToString(); // 插牆充電時為Online

            }
            catch
            {

            }

            // Every exception in the block above is swallowed, so callers always get an object and
            // must treat unset fields as unknown.
            return batteryInfo;

        } // GetBatteryInfo
    } // BatteryInfo
}
