/*
 * Lists the serial ports present now by reading port names from the SERIALCOMM device map. It then
 * walks every bus, device and instance key under the Enum tree and keeps each instance whose
 * Device Parameters PortName is one of those names. Each kept instance becomes one text entry
 * built from its bus, a short code from DeviceCode, the port name and its friendly name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace PortEnumeration
{
    internal static class PortCatalog
    {
        // One entry a present port: "<bus>#<VID><PID> <port name> <friendly name>", ending in '\a'
        // for a display with its own USB interface (service usbser).
        public static string[] GetPortEntries()
        {
            List<string> entries = new List<string>(), ports = new List<string>();
            using (RegistryKey present = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
            {
                // Without the device map no port counts as present, so an empty array comes back
                // before the Enum tree is read.
                if (present == null) return entries.ToArray();
                foreach (string name in present.GetValueNames()) ports.Add(present.GetValue(name).ToString());
            }
            using (RegistryKey buses = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum"))
            {
                if (buses == null) return entries.ToArray();
                foreach (string bus in buses.GetSubKeyNames())
                    using (RegistryKey devices = buses.OpenSubKey(bus))
                        foreach (string device in devices.GetSubKeyNames())
                            using (RegistryKey instances = devices.OpenSubKey(device))
                                foreach (string instance in instances.GetSubKeyNames())
                                    using (RegistryKey details = instances.OpenSubKey(instance))
                                    using (RegistryKey parameters = details.OpenSubKey("Device Parameters"))
                                    {
                                        // Instances lacking a Device Parameters key or a string
                                        // PortName give null here and are skipped on the next
                                        // line.
                                        string port = parameters == null ? null : parameters.GetValue("PortName") as string;
                                        // Ports absent from the device map are skipped, and two
                                        // instances naming the same port give two entries.
                                        if (port == null || !ports.Contains(port)) continue;
                                        bool ownUsb = string.Equals(details.GetValue("Service") as string, "usbser", StringComparison.OrdinalIgnoreCase);
                                        // E.g. bus "usb", device "VID_0403&PID_6001", port "COM3"
                                        // and name "Cable" give "USB#04036001 COM3 Cable".
                                        entries.Add(bus.ToUpper() + "#" + DeviceCode(device.ToUpper()) + " " + port + " " + details.GetValue("FriendlyName") + (ownUsb ? "\a" : ""));
                                    }
            }
            return entries.ToArray();
        }

        // "VID_0403&PID_6001" -> "04036001".
        private static string DeviceCode(string device)
        {
            int vid = device.IndexOf("VID_"), pid = device.IndexOf("PID_");
            // Without both markers the name is padded with '0' and cut to eight characters, so
            // "PNP0501" becomes "PNP05010".
            if (vid < 0 || pid < 0) return device.PadRight(8, '0').Substring(0, 8);
            return device.Substring(vid + 4, 4) + device.Substring(pid + 4, 4);
        }
    }
}
