/*
 * Exported AT protocol meter whose firmware override simply returns the base implementation's
 * result.
 */
using MELVOLIN.Welraren.Engine;

namespace MELVOLIN.Welraren.Engine.Devices
{
    [DeviceExport("GV", "300", "MELVOLIN.Welraren.Engine.Devices.Images.Gmate WHeeL.png")]
    public class GmateWheelNew : ATProtocolDevice
    {
        public override string GetFirmwareVersion()
        {
            return base.GetFirmwareVersion();
        }
    }
}
