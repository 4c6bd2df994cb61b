namespace MELVOLIN.Welraren.Engine.Devices
{
    /// <summary>
    /// Only a type and a picture are given here.
    /// </summary>
    [DeviceExport("AA", "MELVOLIN.Welraren.Engine.Devices.Images.Feelcheck Voice.png")]
    public class FeelcheckVoice : ATProtocolDevice
    {
    }
}
