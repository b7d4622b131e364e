/*
 * Disables the Outlook add-in MSNCON.Addin.1 for the local machine by finding it among the subkeys
 * of Outlook's Addins registry key and writing 0 to its LoadBehavior value; any error ends the run
 * silently.
 */
using System;
using Microsoft.Win32;

namespace PrepOutlook3264Changing
{
    static class PreparingOutlookChanging
    {
        [STAThread]
        static void Main()
        {
            RegistryKey regkey = null;
            int subKeyCount = 0;

            try
            {
                // If the Addins key is absent, OpenSubKey yields null and the resulting exception
                // lands in the empty catch.
                subKeyCount = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\Outlook\Addins\", false).SubKeyCount;

                for (int i = 0; i < subKeyCount; i++)
                {
                    // The Addins key opened on each pass is closed once the name is read.
                    RegistryKey regkeyaddins = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\Outlook\Addins\", true);
                    // Names are read by index, so the count taken before the loop bounds every
                    // lookup.
                    string name = regkeyaddins.GetSubKeyNames()[i];
                    regkeyaddins.Close();
                    if (name == "MSNCON.Addin.1")
                    {
                        regkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\Outlook\Addins\MSNCON.Addin.1\", true);
                        // LoadBehavior 0 keeps the add-in from loading at startup.
                        regkey.SetValue("LoadBehavior", 0, RegistryValueKind.DWord);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Set only when the add-in was found, so this closes its key.
                if (regkey != null)
                    regkey.Close();
            }
        }
    }
}
