/*
 * Plain data holder with settable properties for a battery's ID, capacities, health degree and
 * power-line status.
 */
namespace SCM_Service.function
{
    public class BatteryInfoList
    {
         public string   ID { get; set; }
         public double DesignedCapacity { get; set; }
         public double FullChargedCapacity { get; set; }
         public int HealthDegree { get; set; }

         public string PowerLineStatus { get; set; }
    }
}
