// Stand-in for the hardware-monitor library, which reads sensors through a kernel driver. The
// hardware and its sensors come from the XML file named by the environment variable
// HARDWARE_SENSORS:
//   <computer>
//     <hardware type="GpuNvidia" name="...">
//       <sensor type="Load" name="GPU Core" value="23.5"/>   (no value: no reading)
//       <hardware .../>                                       (sub-hardware)
//     </hardware>
//   </computer>
// Open reads the file; Update re-reads the hardware's sensors from it. GPU hardware is listed
// only when GPUEnabled is set. No file means no hardware.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Monitor.Hardware
{
    public enum HardwareType
    {
        GpuNvidia,
        GpuAti
    }

    public enum SensorType
    {
        Clock,
        Load
    }

    public interface ISensor
    {
        SensorType SensorType { get; }
        string Name { get; }
        float? Value { get; }
    }

    public interface IHardware
    {
        HardwareType HardwareType { get; }
        IHardware[] SubHardware { get; }
        ISensor[] Sensors { get; }
        void Update();
    }

    public class Computer
    {
        public bool GPUEnabled { get; set; }

        public IHardware[] Hardware { get; private set; } = new IHardware[0];

        public void Open()
        {
            string file = Environment.GetEnvironmentVariable("HARDWARE_SENSORS");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return;
            }
            Hardware = XDocument.Load(file).Root.Elements("hardware")
                .Select((element, index) => new FileHardware(file, new[] { index }, element))
                .Where(hardware => GPUEnabled || (hardware.HardwareType != HardwareType.GpuNvidia && hardware.HardwareType != HardwareType.GpuAti))
                .ToArray();
        }

        public void Close()
        {
            Hardware = new IHardware[0];
        }
    }

    internal class FileSensor : ISensor
    {
        public SensorType SensorType { get; set; }
        public string Name { get; set; }
        public float? Value { get; set; }
    }

    internal class FileHardware : IHardware
    {
        private readonly string file;
        // The position of this hardware in the file, one index per nesting level.
        private readonly int[] path;

        public FileHardware(string file, int[] path, XElement element)
        {
            this.file = file;
            this.path = path;
            HardwareType = (HardwareType)Enum.Parse(typeof(HardwareType), (string)element.Attribute("type"));
            SubHardware = element.Elements("hardware")
                .Select((sub, index) => (IHardware)new FileHardware(file, path.Concat(new[] { index }).ToArray(), sub)).ToArray();
            ReadSensors(element);
        }

        public HardwareType HardwareType { get; }
        public IHardware[] SubHardware { get; }
        public ISensor[] Sensors { get; private set; }

        public void Update()
        {
            XElement element = XDocument.Load(file).Root;
            foreach (int index in path)
            {
                element = element.Elements("hardware").ElementAt(index);
            }
            ReadSensors(element);
        }

        private void ReadSensors(XElement element)
        {
            Sensors = element.Elements("sensor").Select(sensor => (ISensor)new FileSensor
            {
                SensorType = (SensorType)Enum.Parse(typeof(SensorType), (string)sensor.Attribute("type")),
                Name = (string)sensor.Attribute("name"),
                Value = sensor.Attribute("value") == null ? (float?)null : float.Parse((string)sensor.Attribute("value"), CultureInfo.InvariantCulture)
            }).ToArray();
        }
    }
}
