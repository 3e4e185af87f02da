using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace BraveTor.Commons
{
    /// <summary>
    /// Identifies this PC to the login server: SHA-256 (lower-case hex) of the Windows MachineGuid
    /// and the machine name, so it stays the same across runs and users of one PC.
    /// </summary>
    public static class MachineFingerPrint
    {
        public static string Generate()
        {
            string machineGuid = "";
            if (OperatingSystem.IsWindows())
            {
                // The 64-bit view holds MachineGuid even when this process runs as 32-bit.
                using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                machineGuid = Convert.ToString(key?.GetValue("MachineGuid")) ?? "";
            }
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(machineGuid + "|" + Environment.MachineName)));
        }
    }
}
