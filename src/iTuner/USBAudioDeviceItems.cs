/*
 * Finds sound devices that sit on a USB composite device by querying WMI and caches the result as
 * a map from each sound device's name to its DeviceID. The USBDevices getter builds the map once,
 * on first access under a lock, by comparing every sound device's DeviceID with the DeviceID of
 * every USB composite device. Later accesses return the same cached instance without querying
 * again, so devices attached after the first call are not picked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows.Forms;

namespace iTuner
{
    public class USBAudioDeviceItems : Dictionary<string, string>
    {
        protected USBAudioDeviceItems()
        {

        }
        /// <summary>
        /// Constructors are protected, so outside code gets the shared map through USBDevices
        /// rather than building its own.
        /// </summary>
        protected USBAudioDeviceItems(IDictionary<string, string> dictionary) : base(dictionary)
        {
        }

        private static readonly object devicesLock = new object();

        /// <summary>
        /// Volatile makes the instance assigned inside the lock visible to the unlocked null check
        /// in other threads.
        /// </summary>
        private static volatile USBAudioDeviceItems instance = null;
     

        public static USBAudioDeviceItems USBDevices
        {

            get
            {
                System.Threading.Mutex m = new System.Threading.Mutex();
                m.WaitOne();

                    if (instance == null)
                    {
                        lock (devicesLock)
                        {
                            // Checked again inside the lock, so only the first thread to enter
                            // builds the map.
                            if (instance == null)
                            {
                                USBAudioDeviceItems items = new USBAudioDeviceItems();
                              
                             
                                
                                ManagementObjectSearcher soundSearcher = new ManagementObjectSearcher(
                                           "Select * From Win32_SoundDevice");
                            ManagementObjectSearcher usbSearcher = new ManagementObjectSearcher(
                                           "Select * From CIM_USBDevice");




                                foreach (ManagementObject sd in soundSearcher.Get())
                                {
                                    if (sd["Name"] != null && sd["DeviceID"] != null)
                                    {
                                        String audioName = sd["Name"].ToString();
                                        String audioDeviceID = sd["DeviceID"].ToString();


                                        // Only IDs of the form A\X&Y&Z\B are considered: three
                                        // backslash-separated parts, with a middle part of three
                                        // ampersand-separated fields.
                                        if (audioDeviceID.Split(new[] { '\\' }).Length == 3 && audioDeviceID.Split(new[] { '\\' })[1].Split(new[] { '&' }).Length == 3)
                                        {
                                            foreach (ManagementObject mo in usbSearcher.Get())
                                            {
                                                if (mo["Name"] != null && mo["DeviceID"] != null && mo["Name"].ToString().ToLower().Contains("usb composite device"))
                                                {
                                                    string deviceID = mo["DeviceID"].ToString();
                                                    // A composite ID such as C\X&Y\D matches A\X&Y&Z\B
                                                    // because its middle part has two fields and both
                                                    // equal the audio ID's first two fields.
                                                    if (deviceID.Split(new[] { '\\' }).Length == 3 && deviceID.Split(new[] { '\\' })[1].Split(new[] { '&' }).Length == 2 && audioDeviceID.Split(new[] { '\\' })[1].Split(new[] { '&' })[0] == deviceID.Split(new[] { '\\' })[1].Split(new[] { '&' })[0] && audioDeviceID.Split(new[] { '\\' })[1].Split(new[] { '&' })[1] == deviceID.Split(new[] { '\\' })[1].Split(new[] { '&' })[1])
                                                    {
                                                        // When two sound devices share a name, the first one
                                                        // matched keeps its DeviceID.
                                                        if (!items.ContainsKey(audioName))
                                                            items.Add(audioName, audioDeviceID);

                                                    }
                                                }

                                            }


                                        }
                                    }
                                }
                                // Assigned only after the map is fully built, so other threads
                                // never see a partly filled instance.
                                instance = items;




                            }
                        }
                    }

                m.Close();
                return instance;


            }
        }
    }
}
