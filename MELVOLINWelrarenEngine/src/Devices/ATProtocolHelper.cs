using System;
using System.ComponentModel.Composition;

namespace MELVOLIN.Welraren.Engine.Devices
{
    /// <summary>
    /// The AT protocol of the meters, plain ASCII over the USB serial port.
    /// Command: "AT+" NAME ["=" ARGS] CR, e.g. "AT+REC=3\r".
    /// Reply:   one line "+" NAME ":" VALUE CR LF, e.g. "+CNT:12\r\n", or "ERROR" CR LF.
    /// Empty lines are skipped. Commands: FW (firmware version), TYPE (model type), SN (serial
    /// number), STAT (status), CNT (stored records), REC=n (record n, 1 is the oldest),
    /// TIME=yyMMddHHmmss (set the clock), SAMPLE=value (store a sample reading) and CLR (clear
    /// the memory); the last three answer "OK".
    /// </summary>
    [Export(typeof(ProtocolHelper))]
    public class ATProtocolHelper : ProtocolHelper
    {
        public ATProtocolHelper()
        {
            DefaultDevice = new DefaultATProtocolDevice();
        }

        public override string BuildCommand(string command)
        {
            return "AT+" + command + "\r";
        }

        public override string GetFirmwareVersion(ICommandInvoker invoker)
        {
            return Request(invoker, "FW");
        }

        public override string GetDeviceType(ICommandInvoker invoker)
        {
            return Request(invoker, "TYPE");
        }

        public override string GetSerial(ICommandInvoker invoker)
        {
            return Request(invoker, "SN");
        }

        private string Request(ICommandInvoker invoker, string command)
        {
            return ExtractData(invoker.InvokeCommand(BuildCommand(command)));
        }

        /// <summary>
        /// The VALUE of a reply; empty for "ERROR" or no reply.
        /// </summary>
        public override string ExtractData(string datas)
        {
            if (string.IsNullOrEmpty(datas) || !datas.StartsWith("+")) return string.Empty;
            int colon = datas.IndexOf(':');
            return colon < 0 ? string.Empty : datas.Substring(colon + 1);
        }

        /// <summary>
        /// The meters come with a USB to serial cable.
        /// </summary>
        public override bool CheckDriverName(string driverName)
        {
            return !string.IsNullOrEmpty(driverName) && driverName.IndexOf("USB", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Takes the first whole line out of original and returns it without its CR LF; empty
        /// while no whole line has arrived.
        /// </summary>
        public override string TakeMessage(ref string original)
        {
            while (original != null)
            {
                int end = original.IndexOf("\r\n", StringComparison.Ordinal);
                if (end < 0) break;
                string line = original.Substring(0, end);
                original = original.Substring(end + 2);
                if (line.Length > 0) return line;
            }
            return string.Empty;
        }
    }
}
