/*
 * Abstract base for one wire protocol, used through DeviceManager by every device of that
 * protocol: it builds command strings, asks firmware, type and serial through an invoker supplied
 * by the caller, recognises its drivers by name and takes frames from received text. Only
 * subclasses can set DefaultDevice. ExtractData returns an empty string unless a subclass
 * overrides it.
 */
using System;
using System.Windows;

namespace MELVOLIN.Welraren.Engine.Devices
{
    public abstract class ProtocolHelper
    {
        public DeviceBase DefaultDevice
        {
            get;
            protected set;
        }

        // Build Command
        public abstract String BuildCommand(String command);

        public abstract String GetFirmwareVersion(ICommandInvoker invoker);

        public abstract String GetDeviceType(ICommandInvoker invoker);

        public abstract String GetSerial(ICommandInvoker invoker);

        public virtual String ExtractData(String datas)
        {
            return String.Empty;
        }

        /// <summary>
        /// 检查 驱动是否是该协议的驱动
        /// </summary>
        /// <param name="driverName">需检查的驱动名称</param>
        /// <returns>是否是该协议的驱动</returns>
        public abstract bool CheckDriverName(String driverName);

        /// <summary>
        /// 取出第一帧
        /// </summary>
        /// <param name="original">原始数据</param>
        /// <returns>返回取出的第一帧</returns>
        public abstract string TakeMessage(ref String original);
    }
}
