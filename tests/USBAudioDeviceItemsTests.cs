/*
 * Checks that USBAudioDeviceItems.USBDevices returns the expected name-to-ID pairs from a sample
 * repository, makes a concurrent caller wait while the first read is in progress, and keeps
 * returning the same object afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace iTuner.Tests
{
    public class USBAudioDeviceItemsTests
    {
        /// <summary>
        /// Only two pairs are expected: No ID has no DeviceID, Realtek is not USB, Other PID and
        /// Not Composite share IDs with no composite device, and the second USB Audio Device
        /// repeats a name already kept.
        /// </summary>
        private const string Repository = @"[Win32_SoundDevice]
Name=USB Audio Device
DeviceID=USB\VID_0D8C&PID_0014&MI_00\6&1&0&0000
[Win32_SoundDevice]
Name=No ID
[Win32_SoundDevice]
Name=Realtek High Definition Audio
DeviceID=HDAUDIO\FUNC_01&VEN_10EC&DEV_0887&SUBSYS_1458A0C3&REV_1003\4&2B1E5B2C&0&0001
[Win32_SoundDevice]
Name=Other PID
DeviceID=USB\VID_1111&PID_0001&MI_00\6&2&0&0000
[Win32_SoundDevice]
Name=Not Composite
DeviceID=USB\VID_2222&PID_0002&MI_00\6&3&0&0000
[Win32_SoundDevice]
Name=USB Audio Device
DeviceID=USB\VID_3333&PID_0003&MI_00\6&4&0&0000
[Win32_SoundDevice]
Name=Headset
DeviceID=USB\VID_046D&PID_0A44&MI_02\6&5&0&0002
[CIM_USBDevice]
Name=USB Composite Device
DeviceID=USB\VID_0D8C&PID_0014\5&1
[CIM_USBDevice]
Name=USB Composite Device
DeviceID=USB\VID_1111&PID_0009\5&2
[CIM_USBDevice]
Name=USB Input Device
DeviceID=USB\VID_2222&PID_0002\5&3
[CIM_USBDevice]
Name=USB Composite Device
DeviceID=USB\VID_3333&PID_0003\5&4
[CIM_USBDevice]
Name=USB Composite Device
DeviceID=USB\VID_046D&PID_0A44\5&5
";

        [Fact]
        public void USBDevicesMapsUSBAudioDevicesOfCompositeDevicesOnce()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Repository);
            string pipe = path + ".pipe";
            Process.Start("mkfifo", pipe).WaitForExit();
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", pipe);
            Task<USBAudioDeviceItems> first = Task.Run(() => USBAudioDeviceItems.USBDevices);
            // Opening the pipe for writing waits for the first enumeration's reader; the echoed
            // line then tells the test the read is under way, and cat forwards stdin into the
            // pipe.
            Process enumeration = Process.Start(new ProcessStartInfo("sh", "-c \"exec 3>" + pipe + " && echo && cat >&3\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            enumeration.StandardOutput.ReadLine();
            // A second call must still be waiting after 500 ms.
            Assert.False(Task.Factory.StartNew(() => USBAudioDeviceItems.USBDevices, TaskCreationOptions.LongRunning).Wait(500));
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", path);
            enumeration.StandardInput.Write(Repository);
            enumeration.StandardInput.Close();

            USBAudioDeviceItems devices = first.Result;

            Assert.Equal(new Dictionary<string, string>
            {
                { "USB Audio Device", @"USB\VID_0D8C&PID_0014&MI_00\6&1&0&0000" },
                { "Headset", @"USB\VID_046D&PID_0A44&MI_02\6&5&0&0002" }
            }, devices);
            // Emptying the file proves the later call reuses the result instead of reading again.
            File.WriteAllText(path, "");
            Assert.Same(devices, USBAudioDeviceItems.USBDevices);
        }
    }
}
