using System;
using System.IO;

namespace OnMeetingHelpers.Example
{
    /// <summary>
    /// Example of the helpers library. Usage: OnMeetingHelpers.Example.exe FOLDER KEY VERSION, where
    /// FOLDER holds AppSettings.xml and KEY names the version setting to compare VERSION with.
    /// </summary>
    internal static class Program
    {
        private const string SecurityKey = "OnMeetingHelpers.Example";

        private static void Main(string[] args)
        {
            SettingManager.Load(args[0].TrimEnd('/', '\\') + Path.DirectorySeparatorChar, true);
            Console.WriteLine("HasUpdate(" + args[1] + ", " + args[2] + "): " + InternetHelper.HasUpdate(args[1], args[2]));

            // With no id, the first run makes one and returns the name of the file that holds it.
            var deviceId = MachineHelper.GetMacAddress(null, SecurityKey, out var isNew);
            if (isNew)
            {
                Console.WriteLine("Device id file: " + deviceId);
                deviceId = MachineHelper.GetMacAddress(deviceId, SecurityKey, out isNew);
            }
            Console.WriteLine("Device id: " + deviceId);

            Console.WriteLine("OS: " + MachineHelper.GetOsFriendlyName());
            Console.WriteLine("Host name: " + MachineHelper.GetName());
            Console.WriteLine("IPv4 addresses: " + string.Join(", ", MachineHelper.GetLocalIpAddresses()));

            var encrypted = "Tiếng Việt".Encrypt(SecurityKey);
            Console.WriteLine("Encrypted: " + encrypted + ", decrypted: " + encrypted.Decrypt(SecurityKey));
        }
    }
}
