/*
 * Describes an EtherNet/IP generator device, built from either a serialized descriptor or a
 * connection descriptor, with each constructor handing its input to the base.
 */
using IDEA.CommonModels;
using IDEA.CommonModels.Connection;
using IDEA.CommonModels.Interfaces;
using IDEA.Hardware.Descriptors;

namespace PrinoLia.Generator;

public class MagGeneratorDescriptor : EthernetIPDeviceDescriptor
{
    /// <summary>
    /// Sets no device type here, unlike the connection overload.
    /// </summary>
    public MagGeneratorDescriptor(IHardwareSerializableDescriptor devDesc) : base(devDesc)
    {
    }
    /// <summary>
    /// This overload always tags the device as MagGenerator.
    /// </summary>
    public MagGeneratorDescriptor(EthernetIPConnectionDescriptor devConn) :
        base(devConn, HardwareDeviceType.MagGenerator)
    {
    }

}
