/*
 * Builds a device identifier string by querying WMI in a fixed order: BIOS serial, then baseboard
 * serial, then system product UUID. The first usable value is returned with a prefix naming its
 * source. Any exception in these queries ends the search and falls back to the machine name.
 */
using System;
using System.Management;

namespace Pellaza.Service
{
    public static class HardwareHelper
    {
        public static string GetHardwareId()
        {
            try
            {
                // Try BIOS Serial
                using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
                {
                    // Only the first row with a usable serial matters, and returning from inside
                    // the loop still disposes the searcher through the using block.
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        var biosSerial = queryObj["SerialNumber"]?.ToString()?.Trim();
                        // A whitespace-only serial becomes empty after Trim and is skipped, and
                        // upper-casing before the comparison rejects that placeholder text in any
                        // casing.
                        if (!string.IsNullOrEmpty(biosSerial) && biosSerial.ToUpper() != "TO BE FILLED BY O.E.M.")
                        {
                            return "BIOS-" + biosSerial;
                        }
                    }
                }

                // Try Motherboard Serial
                using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard"))
                {
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        var mbSerial = queryObj["SerialNumber"]?.ToString()?.Trim();
                        if (!string.IsNullOrEmpty(mbSerial))
                        {
                            // Unlike the BIOS check, no placeholder text is filtered here, so any
                            // non-empty baseboard serial is accepted.
                            return "MB-" + mbSerial;
                        }
                    }
                }

                // Try System UUID
                using (var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
                {
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        var uuid = queryObj["UUID"]?.ToString()?.Trim();
                        if (!string.IsNullOrEmpty(uuid))
                        {
                            return "UUID-" + uuid;
                        }
                    }
                }
            }
            catch { }

            // Reached when all three queries yield nothing or one of them throws; for a machine
            // named LAB01 this returns "WIN-UNKNOWN-LAB01".
            return "WIN-UNKNOWN-" + Environment.MachineName;
        }
    }
}
