// Stand-in for the host framework's common models (IDEA.CommonModels), which can't be had: only
// the members that the driver and its host call.
using IDEA.CommonModels.Connection;
using IDEA.CommonModels.Interfaces;

namespace IDEA.CommonModels
{
    public enum HardwareDeviceType
    {
        MagGenerator,
    }

    /// <summary>
    /// One device of a host's hardware configuration file, as Newtonsoft fills it: whole numbers in
    /// Data come as long, objects as JObject.
    /// </summary>
    public class HardwareSerializableDescriptor : IHardwareSerializableDescriptor
    {
        public string Name { get; set; } = "";
        public HardwareDeviceType DeviceType { get; set; }
        public bool Enabled { get; set; }
        public EthernetIPConnectionDescriptor Connection { get; set; } = new();
        public Dictionary<string, object> Data { get; set; } = new();
    }
}

namespace IDEA.CommonModels.Connection
{
    public class EthernetIPConnectionDescriptor
    {
        public string IPAddress { get; set; } = "";
    }
}

namespace IDEA.CommonModels.Interfaces
{
    public interface IHardwareSerializableDescriptor
    {
        string Name { get; }
        HardwareDeviceType DeviceType { get; }
        bool Enabled { get; }
        EthernetIPConnectionDescriptor Connection { get; }
        Dictionary<string, object> Data { get; }
    }
}
