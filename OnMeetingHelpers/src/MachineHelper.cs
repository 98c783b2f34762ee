/*
 * Collects facts about the local machine: a lasting device identifier, the Windows product name
 * from the registry, the host's IPv4 addresses and the machine name. The identifier is kept
 * encrypted with the caller's key in files under the roaming application-data folder, so a later
 * call reads back what an earlier one stored. Registry reads go through HKLM_GetString, which
 * turns every failure into an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace OnMeetingHelpers
{
    public static class MachineHelper
    {
        /// <summary>
        /// If deviceId names an existing non-empty file, returns its decrypted content. If no such
        /// file exists, stores deviceId under a hashed "i_d_" name and returns it. With an empty
        /// deviceId, returns the first non-empty "i_d_" file found. Otherwise builds a new value
        /// and returns the name of the file holding it, which a later call can pass back. The out
        /// flag is true whenever a file was written.
        /// </summary>
        public static string GetMacAddress(string deviceId, string securityKey, out bool isPropertiesSettingsSave)
        {
            var fileName = deviceId;
            isPropertiesSettingsSave = false;
            var directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TranSData\";
            if (!string.IsNullOrEmpty(fileName))
            {
                var file = directoryPath + fileName;
                if (File.Exists(file))
                {
                    var content = File.ReadAllText(file);
                    if (!string.IsNullOrEmpty(content))
                        return content.Decrypt(securityKey);
                }
                else
                {
                    if (!Directory.Exists(directoryPath))
                        Directory.CreateDirectory(directoryPath);
                    fileName = "i_d_" + deviceId.HashMd5();
                    isPropertiesSettingsSave = true;
                    File.WriteAllText(directoryPath + fileName,
                        deviceId.Encrypt(securityKey));
                    return deviceId;
                }
            }
            else
            {
                if (Directory.Exists(directoryPath))
                {
                    var dirFiles = Directory.GetFiles(directoryPath);
                    foreach (var dirFile in dirFiles)
                    {
                        var fileInfo = new FileInfo(dirFile);
                        if (fileInfo.Name.StartsWith("i_d_"))
                        {
                            var content = File.ReadAllText(dirFile);
                            if (!string.IsNullOrEmpty(content))
                                return content.Decrypt(securityKey);
                        }
                    }
                }
            }

            // Also reached when the named file exists but is empty; fileName still holds the
            // passed deviceId, so the new value overwrites that file.
            deviceId = string.Empty;
            try
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only the first adapter that is up counts; an exception while listing leaves
                    // deviceId empty and the random branch is taken.
                    if (nic.OperationalStatus != OperationalStatus.Up) continue;
                    deviceId = AddressBytesToString(nic.GetPhysicalAddress().GetAddressBytes());
                    break;
                }
            }
            catch (Exception)
            {
                // ignored
            }


            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = StringHelper.GetRandomString(10) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssffff");
            }
            else
            {
                // E.g. adapter 00:1A:2B:3C:4D:5E becomes "001A2B3C4D5E_" plus an 18-digit
                // timestamp down to ten-thousandths of a second.
                deviceId = deviceId.Replace(":", "") + "_" + DateTime.Now.ToString("yyyyMMddHHmmssffff");
            }

            if (string.IsNullOrEmpty(fileName))
                fileName = "i_d_" + deviceId.HashMd5();

            if (!Directory.Exists(directoryPath))
                Directory.CreateDirectory(directoryPath);
            File.WriteAllText(directoryPath + fileName,
                deviceId.Encrypt(securityKey));

            deviceId = fileName;
            isPropertiesSettingsSave = true;
            return deviceId;
        }

        public static string AddressBytesToString(byte[] addressBytes)
        {
            // Two uppercase hex digits per byte joined by colons, e.g. {0x00, 0x1A, 0xFF} gives
            // "00:1A:FF".
            return string.Join(":", addressBytes.Select(b => $"{b:X2}").ToArray());
        }

        public static string GetOsFriendlyName()
        {
            var productName = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName");
            var servicePack = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CSDVersion");
            // E.g. "Windows 10 Pro" with no CSDVersion gives "Microsoft Windows 10 Pro"; a name
            // already starting with "Microsoft" gets no prefix.
            if (productName != "")
            {
                return (productName.StartsWith("Microsoft") ? "" : "Microsoft ") + productName
                       + (servicePack != "" ? " " + servicePack : "");
            }

            return "";
        }

        public static string HKLM_GetString(string path, string key)
        {
            try
            {
                using (var rk = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (rk == null) return "";
                    // A non-string value makes the cast throw, which the catch also turns into an
                    // empty string.
                    return (string) rk.GetValue(key, "");
                }
            }
            catch
            {
                return "";
            }
        }

        public static List<string> GetLocalIpAddresses()
        {
            List<string> ipAddrList = new List<string>();
            foreach (var hostAddress in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (hostAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ipAddrList.Add(hostAddress.ToString());
                }
            }

            return ipAddrList;
        }

        public static string GetName()
        {
            return Environment.MachineName;
        }
    }
}
