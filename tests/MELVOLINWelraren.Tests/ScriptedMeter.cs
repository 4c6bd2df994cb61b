using System;
using System.Collections.Generic;
using MELVOLIN.Welraren.Engine.Devices;

namespace MELVOLINWelraren.Tests
{
    /// <summary>
    /// Plays a meter: answers each command with its scripted bytes, framed by the AT helper as
    /// DeviceManager.InvokeCommand does; an unscripted command gets no reply.
    /// </summary>
    internal class ScriptedMeter : ICommandInvoker
    {
        public readonly Dictionary<string, string> Replies = new Dictionary<string, string>();
        public readonly List<string> Sent = new List<string>();

        public string InvokeCommand(string command, int timeout = 1000)
        {
            Sent.Add(command);
            string buffer;
            if (!Replies.TryGetValue(command, out buffer)) return String.Empty;
            return DeviceManager.Instance.GetProtocolHelper<ATProtocolHelper>().TakeMessage(ref buffer);
        }
    }
}
