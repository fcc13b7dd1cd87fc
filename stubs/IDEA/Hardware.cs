// Stand-in for the host framework's hardware layer (IDEA.Hardware.*), which can't be had: the
// device and descriptor bases, and the device service with the two calls a host makes.
using IDEA.CommonModels;
using IDEA.CommonModels.Connection;
using IDEA.CommonModels.Interfaces;
using IDEA.Hardware.Devices;

namespace IDEA.Hardware.Devices
{
    public abstract class Device
    {
        public string Name { get; set; } = "";
        public bool IsConnected { get; protected set; }
        public bool IsEnabled { get; set; }
        public abstract HardwareDeviceType DeviceType { get; }
    }
}

namespace IDEA.Hardware.Descriptors
{
    public class EthernetIPDeviceDescriptor
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public HardwareDeviceType DeviceType { get; }
        public EthernetIPConnectionDescriptor Connection { get; set; }
        public Dictionary<string, object> Data { get; set; }

        public EthernetIPDeviceDescriptor(IHardwareSerializableDescriptor devDesc)
        {
            Name = devDesc.Name;
            Enabled = devDesc.Enabled;
            DeviceType = devDesc.DeviceType;
            Connection = devDesc.Connection;
            Data = devDesc.Data;
        }

        public EthernetIPDeviceDescriptor(EthernetIPConnectionDescriptor devConn, HardwareDeviceType deviceType)
        {
            Name = devConn.IPAddress;
            Enabled = true;
            DeviceType = deviceType;
            Connection = devConn;
            Data = new Dictionary<string, object>();
        }
    }
}

namespace IDEA.Hardware.Services
{
    public class DeviceOpenedEventArgs : EventArgs
    {
        public Device Device { get; }

        public DeviceOpenedEventArgs(Device device) => Device = device;
    }

    public abstract class DeviceService<TDevice, TDescriptor> where TDevice : Device
    {
        protected List<TDevice> DevCollection { get; } = new();
        public int DevCount => DevCollection.Count;

        public abstract HardwareDeviceType DeviceType { get; }
        public abstract event EventHandler? OnDeviceConnected;
        public abstract event EventHandler? OnDeviceDisconnected;
        public abstract event EventHandler? OnDeviceOpenError;
        public abstract event EventHandler OnDeviceCloseError;

        protected abstract TDevice OpenDevice(TDescriptor device);
        protected abstract void KillDevice(TDevice device);

        /// <summary>
        /// What the host does with its hardware configuration: each device joins DevCollection in
        /// the order of its descriptor.
        /// </summary>
        public void OpenDevices(IEnumerable<TDescriptor> descriptors)
        {
            foreach (var descriptor in descriptors)
                DevCollection.Add(OpenDevice(descriptor));
        }

        public void CloseDevices()
        {
            foreach (var device in DevCollection)
                KillDevice(device);
        }
    }
}
