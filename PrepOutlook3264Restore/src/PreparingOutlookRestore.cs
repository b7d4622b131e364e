using System;
using Microsoft.Win32;

namespace PrepOutlook3264Restore
{
    static class PreparingOutlookRestore
    {
        [STAThread]
        public static void Main()
        {
            RegistryKey regkeyoutlook = null;
            var iSubKeyCount = 0;

            // A missing Addins key, denied access or any other exception ends the run silently.
            try
            {
                iSubKeyCount = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\Outlook\Addins\", false).SubKeyCount;

                for (var i = 0; i < iSubKeyCount; i++)
                {
                    // Reopens the Addins key with write access on every pass and closes it once the
                    // name is read; matching is ordinal, so a name differing only in case is not matched.
                    var regkeyaddins = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\Outlook\Addins\", true);
                    var name = regkeyaddins.GetSubKeyNames()[i];
                    regkeyaddins.Close();
                    if (name == "MSNCON.Addin.1")
                    {
                        regkeyoutlook = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\Outlook\Addins\MSNCON.Addin.1\", true);
                        // 3 is what Office reads as load at startup and load now.
                        regkeyoutlook.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                    }
                }

            }

            catch (Exception)
            {
            }

            finally
            {
                if (regkeyoutlook != null)
                {
                    regkeyoutlook.Close();
                }
            }
        }
    }
}
