/*
 * Prints every key and value pair from USBAudioDeviceItems.USBDevices, one pair per line,
 * separated by two spaces.
 */
using System;
using System.Collections.Generic;
using iTuner;

namespace Example
{
    internal static class Program
    {
        private static void Main()
        {
            foreach (KeyValuePair<string, string> device in USBAudioDeviceItems.USBDevices)
            {
                Console.WriteLine(device.Key + "  " + device.Value);
            }
        }
    }
}
