/*
 * Exported AT protocol meter whose firmware override simply returns the base implementation's
 * result.
 */
using MELVOLIN.Welraren.Engine;

namespace MELVOLIN.Welraren.Engine.Devices
{
    [DeviceExport("GV", "WM0", "MELVOLIN.Welraren.Engine.Devices.Images.wisecheck mini.png")]
    public class WiseMini : ATProtocolDevice
    {
        public override string GetFirmwareVersion()
        {
            return base.GetFirmwareVersion();
        }
    }
}
