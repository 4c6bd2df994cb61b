/*
 * AT protocol meter whose matching and picture come from its DeviceExport attribute.
 */
namespace MELVOLIN.Welraren.Engine.Devices
{
    [DeviceExport("GV", "GV0", "MELVOLIN.Welraren.Engine.Devices.Images.Gmate VOICE.png")]
    public class GmateVoice : ATProtocolDevice
    {
    }
}
