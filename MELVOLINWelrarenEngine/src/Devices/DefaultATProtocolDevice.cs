/*
 * Concrete AT protocol device with no DeviceExport attribute of its own.
 */
namespace MELVOLIN.Welraren.Engine.Devices
{
    public class DefaultATProtocolDevice : ATProtocolDevice
    {
    }
}
