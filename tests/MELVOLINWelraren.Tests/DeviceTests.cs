/*
 * These tests drive the meter models and the AT protocol helper through the shared
 * DeviceManager.Instance, with a ScriptedMeter standing in for the serial link. Each conversation
 * goes through Run, which opens a device on the scripted meter, runs one job and closes it again.
 * The tests check four things: which model the manager picks for a reported type and serial, how
 * downloaded records are parsed or dropped, the exact commands written for each operation, and how
 * TakeMessage splits a receive buffer into CRLF-ended frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELVOLIN.Welraren.Engine;
using MELVOLIN.Welraren.Engine.Devices;
using Xunit;

namespace MELVOLINWelraren.Tests
{
    /// <summary>
    /// The meter models and the AT protocol, reached through DeviceManager.Instance as the program
    /// does, with a scripted meter in place of the serial port.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// The one ATProtocolHelper held by the manager, cast from the base type that
        /// GetProtocolHelper returns.
        /// </summary>
        private static ATProtocolHelper Helper
        {
            get { return (ATProtocolHelper)DeviceManager.Instance.GetProtocolHelper<ATProtocolHelper>(); }
        }

        /// <summary>
        /// Opens the device on the meter, returns whatever the job yields and closes the device in
        /// finally, so a failing assertion or exception inside the job still leaves it closed for
        /// the next Run.
        /// </summary>
        private static T Run<T>(DeviceBase device, ScriptedMeter meter, Func<DeviceBase, T> job)
        {
            device.Open(meter);
            try
            {
                return job(device);
            }
            finally
            {
                device.Close();
            }
        }

        [Fact]
        public void Instance_ComposesTheFiveModelsAndTheHelper()
        {
            // The names are sorted before comparing, so the test does not depend on the order
            // Devices is built in, but the count must be exactly five.
            Assert.Equal(new[] { "FeelcheckVoice", "GmateOrigin", "GmateVoice", "GmateWheelNew", "WiseMini" },
                DeviceManager.Instance.Devices.Select(d => d.GetType().Name).OrderBy(n => n));
            Assert.IsType<DefaultATProtocolDevice>(Helper.DefaultDevice);
            Assert.True(Helper.CheckDriverName("USB Serial Port (COM3)"));
            Assert.False(Helper.CheckDriverName("Communications Port (COM1)"));
        }

        [Theory]
        [InlineData("GV", "GV0123", typeof(GmateVoice))]
        [InlineData("gv", "WM0456", typeof(WiseMini))]
        [InlineData("GV", "300789", typeof(GmateWheelNew))]
        [InlineData("310", "3100001", typeof(GmateOrigin))]
        [InlineData("AA", null, typeof(FeelcheckVoice))]
        [InlineData("GV", "XY0001", typeof(DefaultATProtocolDevice))]
        [InlineData("", "GV0123", typeof(DefaultATProtocolDevice))]
        public void TheModelIsChosenByTypeAndSerialPrefix_ElseTheDefaultDevice(string type, string serial, Type expected)
        {
            // As ScanDevice chooses.
            DeviceBase device = DeviceManager.Instance.Devices.FirstOrDefault(d => d.IsAvailable(type, serial)) ?? Helper.DefaultDevice;
            // A null serial still lets FeelcheckVoice match on its type, while an empty type or an
            // unrecognized serial prefix falls through to the default device.
            Assert.IsType(expected, device);
        }

        [Fact]
        public void GetDatas_DownloadsTheDefaultLayout_LeavingOutMalformedRecords()
        {
            ScriptedMeter meter = new ScriptedMeter();
            meter.Replies["AT+CNT\r"] = "+CNT:3\r\n";
            meter.Replies["AT+REC=1\r"] = "+REC:20240315083000,105,17,0\r\n";
            meter.Replies["AT+REC=2\r"] = "+REC:2024-03-15,abc\r\n";
            // Record 3's reply starts with an empty line and is still expected to parse, while
            // record 2 has too few fields and is dropped.
            meter.Replies["AT+REC=3\r"] = "\r\n+REC:20240316213000,182.5,288,6400\r\n";
            List<string> progress = new List<string>();

            List<Data> datas = Run(Helper.DefaultDevice, meter, d => d.GetDatas((done, total) => progress.Add(done + "/" + total)));

            // Progress counts the records requested rather than the ones kept, so the dropped
            // record 2 still reports 2/3.
            Assert.Equal(new[] { "1/3", "2/3", "3/3" }, progress);
            Assert.Equal(2, datas.Count);
            Assert.Equal(new DateTime(2024, 3, 15, 8, 30, 0), datas[0].DateTime);
            Assert.Equal(105, datas[0].Value);
            Assert.Equal(DataFlags.BeforeMeal | DataFlags.Breakfast, datas[0].Flags);
            Assert.Equal(182.5, datas[1].Value);
            Assert.Equal(6400, datas[1].Step);
            Assert.True(datas[1].IsAfterMeal && datas[1].HasStep);
        }

        [Fact]
        public void GetDatas_DownloadsGmateOriginsLayout_LeavingOutBadLengthsAndDates()
        {
            ScriptedMeter meter = new ScriptedMeter();
            meter.Replies["AT+CNT\r"] = "+CNT:3\r\n";
            meter.Replies["AT+REC=1\r"] = "+REC:000100124031508300001102105\r\n";
            meter.Replies["AT+REC=2\r"] = "+REC:000200124133208300001102105\r\n";
            // Record 3 is shorter than the others, and record 2 differs from record 1 only in its
            // index and date digits, so only record 1 survives.
            meter.Replies["AT+REC=3\r"] = "+REC:0003001240315\r\n";

            List<Data> datas = Run(DeviceManager.Instance.GetDevice<GmateOrigin>(), meter, d => d.GetDatas(null));

            Data data = datas.Single();
            Assert.Equal(new DateTime(2024, 3, 15, 8, 30, 0), data.DateTime);
            Assert.Equal(DataFlags.AfterMeal, data.Flags);
            Assert.Equal(105, data.Value);
        }

        [Fact]
        public void SetTime_InsertSampleData_DeleteMemory_SendTheirCommands()
        {
            ScriptedMeter meter = new ScriptedMeter();
            // The time is sent as two-digit year, month, day, hour, minute and second: 2024-03-15
            // 08:30:05 becomes 240315083005.
            meter.Replies["AT+TIME=240315083005\r"] = "+TIME:OK\r\n";
            // An ERROR reply makes SetTime return false.
            meter.Replies["AT+TIME=240315083006\r"] = "ERROR\r\n";
            meter.Replies["AT+SAMPLE=123\r"] = "+SAMPLE:OK\r\n";
            meter.Replies["AT+CLR\r"] = "+CLR:OK\r\n";
            DeviceBase device = DeviceManager.Instance.GetDevice<GmateVoice>();

            Assert.True(Run(device, meter, d => d.SetTime(new DateTime(2024, 3, 15, 8, 30, 5))));
            Assert.False(Run(device, meter, d => d.SetTime(new DateTime(2024, 3, 15, 8, 30, 6))));
            // Run needs a result, so this job returns a dummy 0.
            Run(device, meter, d => { d.InsertSampleData(123); d.DeleteMemory(); return 0; });

            // The same meter serves all three Run calls, so Sent holds every command in the order
            // written.
            Assert.Equal(new[] { "AT+TIME=240315083005\r", "AT+TIME=240315083006\r", "AT+SAMPLE=123\r", "AT+CLR\r" }, meter.Sent);
        }

        [Fact]
        public void TheMeterIsAskedForItsIdentity_AndNoReplyGivesEmptyAnswers()
        {
            ScriptedMeter meter = new ScriptedMeter();
            meter.Replies["AT+FW\r"] = "+FW:1.0.2\r\n";
            meter.Replies["AT+TYPE\r"] = "+TYPE:GV\r\n";
            meter.Replies["AT+SN\r"] = "+SN:WM0456\r\n";
            meter.Replies["AT+STAT\r"] = "+STAT:READY\r\n";
            DeviceBase device = DeviceManager.Instance.GetDevice<WiseMini>();

            Assert.Equal("1.0.2|GV|WM0456|READY", Run(device, meter,
                d => string.Join("|", d.GetFirmwareVersion(), d.GetDeviceType(), d.GetDeviceSerialnumber(), d.GetDeviceStatus())));
            Assert.True(Run(device, meter, d => d.Tick()));

            ScriptedMeter silent = new ScriptedMeter();
            // The helper is called with the invoker directly, without opening a device, and an
            // unanswered command yields an empty string.
            Assert.Equal("", Helper.GetDeviceType(silent));
            Assert.Equal(0, Run(device, silent, d => d.GetCountOfDatas()));
            Assert.Empty(Run(device, silent, d => d.GetDatas(null)));
            Assert.False(Run(device, silent, d => d.Tick()));
        }

        [Fact]
        public void TakeMessage_WaitsForAWholeFrame_AndTakesOneFrameAtATime()
        {
            string buffer = "+CNT:1";
            // Without a CRLF there is no whole frame yet, so nothing is taken and the buffer is
            // kept for more bytes.
            Assert.Equal("", Helper.TakeMessage(ref buffer));
            buffer += "2\r\n+FW:";
            // Only the text up to the first CRLF is taken, and the partial "+FW:" stays in the
            // buffer.
            Assert.Equal("+CNT:12", Helper.TakeMessage(ref buffer));
            Assert.Equal("+FW:", buffer);

            buffer = "+TYPE:GV\r\n+SN:GV0001\r\n";
            Assert.Equal("+TYPE:GV", Helper.TakeMessage(ref buffer));
            Assert.Equal("+SN:GV0001", Helper.TakeMessage(ref buffer));
            Assert.Equal("", buffer);
            // A reply with no payload, such as ERROR, extracts to an empty string.
            Assert.Equal("", Helper.ExtractData("ERROR"));
        }

        [Fact]
        public void EveryModelsPictureIsAnEmbeddedResource()
        {
            string[] names = typeof(DeviceBase).Assembly.GetManifestResourceNames();
            foreach (DeviceBase device in DeviceManager.Instance.Devices)
            {
                DeviceExportAttribute attr = (DeviceExportAttribute)Attribute.GetCustomAttribute(device.GetType(), typeof(DeviceExportAttribute));
                // Each model's DeviceExportAttribute must name a resource embedded in the engine
                // assembly.
                Assert.Contains(attr.Picture, names);
            }
        }
    }
}
