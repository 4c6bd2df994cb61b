using System;
using System.ComponentModel.Composition;

namespace MELVOLIN.Welraren.Engine.Devices
{
    /// <summary>
    /// Exports a meter model to DeviceManager and names the type, the serial prefix (optional)
    /// and the embedded picture that tell it apart.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class DeviceExportAttribute : ExportAttribute
    {
        public string DeviceType { get; private set; }
        public string SerialPrefix { get; private set; }
        public string Picture { get; private set; }

        public DeviceExportAttribute(string deviceType, string picture)
            : this(deviceType, null, picture)
        {
        }

        public DeviceExportAttribute(string deviceType, string serialPrefix, string picture)
            : base(typeof(DeviceBase))
        {
            DeviceType = deviceType;
            SerialPrefix = serialPrefix;
            Picture = picture;
        }
    }
}
