/*
 * Defines the abstract glucose meter device and the delegates and invoker interface it relies on.
 * A device talks to hardware only through an ICommandInvoker that Open stores and Close clears, so
 * command calls must come between them. The generic variant routes firmware, type, serial and
 * command building to a protocol helper fetched from DeviceManager. Picture loading and device
 * matching both read the DeviceExportAttribute on the concrete type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace MELVOLIN.Welraren.Engine.Devices
{
    /// <summary>
    /// Handler signatures that pass the DeviceManager with the connected device, the driver name,
    /// or the device type and serial that failed.
    /// </summary>
    public delegate void DeviceConnectionHandler(DeviceManager manager, DeviceBase device);
    public delegate void DeviceConnectingHandler(DeviceManager manager, string driver);
    public delegate void DeviceConnectionFailHandler(DeviceManager manager, string deviceType, string serial);

    public interface ICommandInvoker
    {
        /// <summary>
        /// Sends a command and returns the response; the default timeout of 1000 is in whatever
        /// unit the implementation uses.
        /// </summary>
        String InvokeCommand(String command, int timeout = 1000);
    }

    /// <summary>
    /// The helper type T decides which shared ProtocolHelper serves every protocol query of the
    /// device.
    /// </summary>
    public abstract class DeviceBase<T> : DeviceBase where T : ProtocolHelper
    {
        public ProtocolHelper ProtocolHelper
        {
            get
            {
                // Fetched from DeviceManager on each access rather than cached in the device.
                return DeviceManager.Instance.GetProtocolHelper<T>();
            }
        }

        public override string GetFirmwareVersion()
        {
            // Invoker is null until Open is called, and the helper receives it unchanged.
            return ProtocolHelper.GetFirmwareVersion(Invoker);
        }

        public override string GetDeviceType()
        {
            return ProtocolHelper.GetDeviceType(Invoker);
        }

        public override string BuildCommand(string command)
        {
            return ProtocolHelper.BuildCommand(command);
        }

        public override string GetDeviceSerialnumber()
        {
            return ProtocolHelper.GetSerial(Invoker);
        }
    }

    public abstract class DeviceBase
    {
        #region Private Field

        /// <summary>
        /// Null means no open connection; only Open and Close change it.
        /// </summary>
        ICommandInvoker _invoker;

        #endregion

        #region Property

        /// <summary>
        /// The setters are internal, so only code in the engine assembly can fill these cached
        /// values.
        /// </summary>
        public String FirmwareVersion { get; internal set; }
        public String DeviceType { get; internal set; }
        public String DeviceStatus { get; internal set; }
        public String SerialNumber { get; internal set; }
        public int DataCount { get; internal set; }
        public BitmapSource Picture { get; internal set; }

        // Derive Class Override Property
        public abstract String GetFirmwareVersion();
        public abstract String GetDeviceType();
        public abstract String BuildCommand(String command);
        public abstract String GetDeviceStatus();
        public abstract String GetDeviceSerialnumber();
        public abstract int GetCountOfDatas();
        
        protected ICommandInvoker Invoker
        {
            get
            {
                return _invoker;
            }
        }
        #endregion

        #region Method
        // Get Device Picture
        public virtual BitmapSource GetPicture()
        {
            try
            {
                // GetType() gives the runtime type, so the attribute comes from the concrete
                // device class.
                DeviceExportAttribute attr = System.Attribute.GetCustomAttribute(GetType(), typeof(DeviceExportAttribute)) as DeviceExportAttribute;
                if (attr == null)
                    return null;
                // The attribute's Picture is a manifest resource name in the assembly that defines
                // the concrete device.
                Stream stream = GetType().Assembly.GetManifestResourceStream(attr.Picture);
                if (stream == null) return null;
                using (stream)
                {
                    // OnLoad decodes the whole image before the using block disposes the stream,
                    // so the returned frame stays usable.
                    BitmapDecoder bmp = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                    return bmp.Frames[0];
                }
            }
            catch (Exception)
            {
                // Any failure yields null instead of throwing, so callers must accept a missing
                // picture.
                return null;
            }
        }

        protected String InvokeCommand(String command)
        {
            // Without an open invoker the result is an empty string, not an exception.
            if (_invoker == null) return String.Empty;
            return _invoker.InvokeCommand(command);
        }

        public abstract List<Data> GetDatas(Action<int, int> progress);

        public abstract bool SetTime(DateTime dateTime);

        /// <summary>
        /// A second Open replaces the previous invoker without closing it.
        /// </summary>
        internal void Open(ICommandInvoker invoker)
        {
            this._invoker = invoker;
        }

        internal void Close()
        {
            _invoker = null;
        }

        #endregion

        public virtual bool Tick()
        {
            // The device counts as alive only when a firmware query returns a non-empty string.
            return !String.IsNullOrEmpty(GetFirmwareVersion());
        }

        /// <summary>
        /// 判断当前的设备是否与指定设备匹配
        /// </summary>
        public virtual bool IsAvailable(string deviceType, string serial)
        {
            // A null or empty type never matches.
            if (String.IsNullOrEmpty(deviceType)) return false;

            DeviceExportAttribute attr = System.Attribute.GetCustomAttribute(GetType(), typeof(DeviceExportAttribute)) as DeviceExportAttribute;

            if (attr == null) return false;

            // The type compares case-insensitively, but the prefix does not: with prefix "AB",
            // serial "ABC1" matches and "abc1" does not. An empty prefix accepts any serial, null
            // included.
            return deviceType.Equals(attr.DeviceType, StringComparison.InvariantCultureIgnoreCase)
                && (String.IsNullOrEmpty(attr.SerialPrefix) || (!String.IsNullOrEmpty(serial) && serial.StartsWith(attr.SerialPrefix)));
        }

        public abstract void InsertSampleData(int value);

        public abstract void DeleteMemory();
    }
}
