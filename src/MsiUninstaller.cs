/*
 * Removes installed packages by launching msiexec silently with /qn and /norestart, one process
 * per package. Each removal waits a bounded time before moving on. uninstallSoftware removes three
 * packages in a fixed order. uninstallbyTwainName reads device counters from the registry to
 * choose between that full removal and a per-device msiexec run that passes the device name as a
 * property.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
 
namespace Uninstaller
{
    class MsiUninstaller
    {
        #region"Functions"
        /// <summary>
        /// Runs the three removals one after another on the caller's thread. Each waits only up to
        /// its timeout, so a slow msiexec may still be running when the next one starts.
        /// </summary>
        public void uninstallSoftware()
        {
            removewirelesssetup();
            removeremotesetup();
            removeADSDriver2700W();
        }

        public void uninstallbyTwainName(string twainname)
        {
            RegistryKey RegHKLM = Registry.LocalMachine;
            // Opened for writing. When the key is absent, every name falls through to the full
            // removal.
            RegistryKey regkey2 = RegHKLM.OpenSubKey(@"SOFTWARE\Brother\ADS-2200\", true);
            if (regkey2 != null)
            {
                // The casts assume both DWORD values exist; a missing value unboxes null and
                // throws.
                Int32 CountTotal = (Int32)regkey2.GetValue("CountAll");
                Int32 CountLan = (Int32)regkey2.GetValue("COUNTLAN");
                RegHKLM.Close();
                regkey2.Close();
                if (twainname == "Brother ADS-2200")
                {
                    // A single counted device means the whole package set is removed, whichever
                    // name was given.
                    if (CountTotal == 1)
                    {
                        uninstallSoftware();
                    }
                    else
                    {
                        removebyTwainname(twainname);

                    }

                }
                else
                {
                    if (CountTotal == 1)
                    {
                        uninstallSoftware();
                    }
                    else
                    {
                        // Only names other than the fixed one reach this check. When this is the
                        // last networked device, the removewirelesssetup package goes too. For
                        // example, CountAll 3 with COUNTLAN 1 runs both removals, while COUNTLAN 2
                        // runs only the per-device one.
                        if (CountLan == 1)
                        {
                            removebyTwainname(twainname);
                            removewirelesssetup();

                        }
                        else
                        {
                            removebyTwainname(twainname);
                        }
                    }
                }
            }
            else
            {
                uninstallSoftware();
            }
        }
    

        private void removeADSDriver2700W()
        {
            Process removeMsi1 = new Process();
            removeMsi1.StartInfo.FileName = "msiexec.exe";
            removeMsi1.StartInfo.Arguments = "/qn /x \"{980E9A79-DE99-49C0-B6C9-8C659A84FE3C}\" /norestart ";
            removeMsi1.Start();
            // Waits at most 20 seconds and ignores the result, so the method returns after the
            // timeout whether or not msiexec has finished.
            removeMsi1.WaitForExit(20000);

                }


        private void removewirelesssetup()
        {
            Process removeMsi2 = new Process();
            removeMsi2.StartInfo.FileName = "msiexec.exe";
            removeMsi2.StartInfo.Arguments = "/qn /x \"{B0719910-C582-49DF-9790-49CBF9E29711}\" /norestart";
            removeMsi2.Start();
            removeMsi2.WaitForExit(10000);
        }

        private void removeremotesetup()
        {
            Process removeMsi3 = new Process();
            removeMsi3.StartInfo.FileName = "msiexec.exe";
            removeMsi3.StartInfo.Arguments = "/qn /x \"{F421D624-1434-452F-B7BB-A7370D8673A5}\" /norestart";
            removeMsi3.Start();
            removeMsi3.WaitForExit(10000);
        }

        private void removebyTwainname(string twainname)
        {
            Process removeMsi5 = new Process();
            removeMsi5.StartInfo.FileName = "msiexec.exe";
            // Runs the package with /i, REMOVE=LAN and the device name as REMOVENAME. A null name
            // becomes empty, and each embedded double quote is doubled: a"b is sent as "a""b".
            removeMsi5.StartInfo.Arguments = "/qn /norestart /i \"{F381A452-D58D-478A-97B9-4124FAC65E72}\"  REMOVE=LAN REMOVENAME=\"" + (twainname ?? string.Empty).Replace("\"", "\"\"") + "\"";
            removeMsi5.Start();
            removeMsi5.WaitForExit(15000);
        }
 

        private bool checkAdobeReader()
        {
            // Scans the DisplayName of every Uninstall subkey and returns true at the first one
            // containing the fixed substring; subkeys without DisplayName are skipped.
            RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE/Microsoft/Windows/CurrentVersion/Uninstall");
            String[] subKeyNames = regkey.GetSubKeyNames();
            foreach (string keyName in subKeyNames)
            {
                RegistryKey subkey = regkey.OpenSubKey(keyName);
                Object productname = subkey.GetValue("DisplayName");
                if (productname != null)
                {
                    if (productname.ToString().Contains("Adobe Reader"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
   #endregion
   }
}
