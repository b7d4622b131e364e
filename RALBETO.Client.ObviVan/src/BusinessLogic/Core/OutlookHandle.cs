/*
 * Sets up and tears down an ObviVan Outlook profile for the current user, through files on disk
 * and per-user registry keys. PreparingOutlook first removes any existing ObviVan profile. It then
 * writes a .prf profile file whose personal-folders path points at a freshly copied .pst mailbox,
 * sets ImportPRF and policy values, and starts a helper executable. RemoveOutlookProfile, reached
 * from PreparingOutlook or RestoreOutlookValues, kills Outlook, clears the profile folder and key,
 * sets the policy values back and starts a restore helper. Most steps catch their own exceptions,
 * so a failure in one leaves the later ones to run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using RALBETO.Client.Common.Global;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using RALBETO.Client.ObviVan.Resources;

namespace RALBETO.Client.ObviVan.BusinessLogic.Core
{
	public class OutlookHandle
	{
		public OutlookHandle()
		{
		}

		#region Properties
		#endregion

		#region Methods

		/// <summary>
		/// Removes the profile when the Office policy key cannot be written or UAC is on. The
		/// folder cleared is the one ClientPaths gives for the ClientSettings language, and version
		/// picks the Office registry branch, e.g. "15" gives Office\15.0.
		/// </summary>
		public void RestoreOutlookValues(string lang, string version)
		{
			try
			{
				bool canWrite = CanWriteRegEntries(version);
				bool instanceLUA = IsLuaActivate();

				if (!canWrite || instanceLUA)
				{
					RemoveOutlookProfile(ClientPaths.Instance.GetOutlookLanguagePath(ClientSettings.Instance.Language), version);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Forces a full collection and blocks until pending finalizers finish; it is called after
		/// killing Outlook and after file deletes and writes.
		/// </summary>
		private void KillTrash()
		{
		    GC.Collect();// METODO PARA LIMPIAR LOS BYTES DE MEMORIA HEAP
		    GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// Kills every running process whose name is exactly OUTLOOK or SearchProtocolHost, then
		/// collects garbage and waits half a second before the caller touches the profile files and
		/// keys. The name carries no .exe and the match is case-sensitive.
		/// </summary>
		private void KillOutlookProcess()
		{
		    string[] officeProcess =
		    {
		        "OUTLOOK",
		        "SearchProtocolHost"
		    };

		    var processes = from proc in Process.GetProcesses()
		                    where officeProcess.Contains(proc.ProcessName)
		                    select proc;

		    foreach (var process in processes)
		    {
		        // A hung process is killed too, and a failed Kill (the process already exited, or
		        // access is denied) goes on to the next match.
		        try
		        {
		            process.Kill();
		        }
		        catch (Exception)
		        {
		            continue;
		        }
		    }

		    KillTrash();
		    Thread.Sleep(500);
		}

		/// <summary>
		/// Walks the value names under HKLM Policies\System until it finds EnableLUA, and returns
		/// true only when that value reads "1". A value of 0 or a missing EnableLUA gives false. So
		/// does a missing key: OpenSubKey then returns null and the exception is caught.
		/// </summary>
		public bool IsLuaActivate()
		{
			bool returnValue = false;
			short position = 0;

			try
			{
				for (position = 1; position <= Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System\\", false).ValueCount; position++)
				{
				    if (
				        Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System\\",
				            false).GetValueNames()[position - 1] != "EnableLUA") continue;
				    if (Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System\\", false).GetValue("EnableLUA").ToString() != "1")
				        break;
				    returnValue = true;
				    break;
				}
			}
			catch (Exception)
			{
				returnValue = false;
			}
			return returnValue;
		}

		/// <summary>
		/// Creates or opens Policies\Microsoft\Office\&lt;version&gt;.0\Outlook\Setup under the
		/// current user and writes ModifyAccounts = 0. Any exception, such as denied access, makes
		/// it return false.
		/// </summary>
		public bool CanWriteRegEntries(string version)
		{
			try
			{
				RegistryKey officeKey = Registry.CurrentUser.CreateSubKey("Software\\Policies\\Microsoft\\Office\\" + version + ".0\\Outlook\\Setup", RegistryKeyPermissionCheck.ReadWriteSubTree);

				if (officeKey != null)
				{
					officeKey.SetValue("ModifyAccounts", "0", RegistryValueKind.DWord);
				}
				return true; // No exception happened, things are OK.
			}
			catch (Exception)
			{
				// We got an exception, something went wrong       
				return false;
			}
		}

		/// <summary>
		/// The order is fixed: RemoveOutlookProfile deletes and recreates finalPath, so the .prf
		/// and .pst must be written after it. ImportPRF is then pointed at the .prf path. If the
		/// source .prf is missing, no .prf is written, but the .pst copy, registry changes and
		/// helper launch still run. All exceptions are swallowed.
		/// </summary>
		public void PreparingOutlook(string outlookPrf, string outlookPst, string sourcePath, string finalPath, string version)
		{
			string _prfResFilePath = string.Empty;
			string _pstResFilePath = string.Empty;
			string _prfFinalFile = string.Empty;
			string _pstFinalFile = string.Empty;
			string _newPrfPathLinkFile = string.Empty;

			try
			{
				_prfResFilePath = Path.Combine(sourcePath, outlookPrf);
				_prfFinalFile = Path.Combine(finalPath, outlookPrf);
				_pstResFilePath = Path.Combine(sourcePath, outlookPst);
				// The source mailbox carries a .gmx extension and lands as .pst, e.g.
				// "ObviVan.gmx" becomes finalPath\ObviVan.pst. This path is also written into the
				// profile text.
				_pstFinalFile = Path.Combine(finalPath, outlookPst.Replace(".gmx", ".pst"));

				if (ExistsOutlookProfile(version))
				{
					RemoveOutlookProfile(finalPath, version);
				}

				_newPrfPathLinkFile = ReplaceOutlookProfilePersonalFolders(_prfResFilePath, _pstFinalFile);

				if (!string.IsNullOrEmpty(_newPrfPathLinkFile))
				{
					CreateOutlookPRF(_newPrfPathLinkFile, _prfFinalFile);
				}

				CreateOutlookPST(_pstResFilePath, _pstFinalFile);

				MakeOutlookRegistryChanges(_prfFinalFile, version);

				PrepareOutlookChanging();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Looks for a subkey named exactly ObviVan under the profiles key: Windows Messaging
		/// Subsystem for "14", Office\15.0\Outlook for "15". For any other version the path stays
		/// empty. A missing key or any error gives false.
		/// </summary>
		private bool ExistsOutlookProfile(string version)
		{
			bool exists = false;
			short position = 0;
			string sRegPath = string.Empty;

			if (version == "14")
			{
				sRegPath = "Software\\Microsoft\\WINDOWS NT\\CurrentVersion\\Windows Messaging Subsystem\\Profiles";
			}
			else if (version == "15")
			{
				sRegPath = "Software\\Microsoft\\Office\\15.0\\Outlook\\Profiles";
			}

			try
			{
				for (position = 1; position <= Registry.CurrentUser.OpenSubKey(sRegPath, false).SubKeyCount; position++)
				{

					if (Registry.CurrentUser.OpenSubKey(sRegPath, false).GetSubKeyNames()[position - 1] == "ObviVan")
					{
						exists = true;
						break;
					}
				}
			}
			catch (Exception)
			{
				exists = false;
			}
			return exists;
		}

		/// <summary>
		/// Reverses the registry part of PreparingOutlook before the restore helper starts. The
		/// ObviVan profile key is deleted, ModifyAccounts and the five Disable* values go back to
		/// 0, and the policy Security subtree is removed. ImportPRF is left in place. Setup and
		/// Options are only opened, not created, so a missing key skips its step.
		/// </summary>
		private void RemoveOutlookProfile(string AppDataOutlookPath, string version)
		{

			short position = 0;
			string subKeyName = string.Empty;
			RegistryKey regKey = null;
			string sRegPath = string.Empty;
			string sRegPath_Setup = string.Format("Software\\Policies\\Microsoft\\Office\\{0}.0\\Outlook\\Setup", version);
			string sRegPath_Options = string.Format("Software\\Policies\\Microsoft\\Office\\{0}.0\\Outlook\\Options", version);
			string sRegPath_Security = string.Format("Software\\Policies\\Microsoft\\Office\\{0}.0\\Outlook\\Security", version);

			// Outlook is killed first so that it neither holds the profile folder and mailbox file
			// open during the delete nor keeps or rewrites the old profile state.
			KillOutlookProcess();

			try
			{

				if (Directory.Exists(AppDataOutlookPath))
				{
					Directory.Delete(AppDataOutlookPath, true);
					KillTrash();
				}

				if (!Directory.Exists(AppDataOutlookPath)) // si no existe el subfolder ObviVan vuelve a crearlo
				{
					Directory.CreateDirectory(AppDataOutlookPath);
				}
			}
			catch (Exception)
			{
				//Do Nothing.
			}
			finally
			{
				KillTrash();
			}

			if (version == "14")
			{
				sRegPath = "Software\\Microsoft\\WINDOWS NT\\CurrentVersion\\Windows Messaging Subsystem\\Profiles";
			}
			else if (version == "15")
			{
				sRegPath = "Software\\Microsoft\\Office\\15.0\\Outlook\\Profiles";
			}

			try
			{
				// Names are read by 1-based position; the first exact ObviVan match has its whole
				// tree deleted. Passing false keeps DeleteSubKeyTree from throwing when the key is
				// already gone.
				for (position = 1; position <= Registry.CurrentUser.OpenSubKey(sRegPath, true).SubKeyCount; position++)
				{

					subKeyName = Registry.CurrentUser.OpenSubKey(sRegPath, true).GetSubKeyNames()[position - 1];

					if (subKeyName == "ObviVan")
					{
						Registry.CurrentUser.DeleteSubKeyTree(string.Format("{0}\\{1}", sRegPath, subKeyName), false);
						break;
					}
				}
			}
			catch (Exception)
			{
				//Do Nothing.
			}

			try
			{
				regKey = Registry.CurrentUser.OpenSubKey(sRegPath_Setup, true);
				regKey.SetValue("ModifyAccounts", "0", RegistryValueKind.DWord);
			}
			catch (Exception)
			{
				//Do Nothing.
			}
			finally
			{
				if (regKey != null)
				{
					regKey.Close();
				}
			}

			try
			{
				regKey = Registry.CurrentUser.OpenSubKey(sRegPath_Options, true);
				regKey.SetValue("DisableExchange", "0", RegistryValueKind.DWord);
				regKey.SetValue("DisableHTTP", "0", RegistryValueKind.DWord);
				regKey.SetValue("DisableIMAP", "0", RegistryValueKind.DWord);
				regKey.SetValue("DisableOtherTypes", "0", RegistryValueKind.DWord);
				regKey.SetValue("DisablePOP3", "0", RegistryValueKind.DWord);
			}
			catch (Exception)
			{
				//Do Nothing.
			}
			finally
			{
				if (regKey != null)
				{
					regKey.Close();
				}
			}

			try
			{
				Registry.CurrentUser.DeleteSubKeyTree(sRegPath_Security, false);
			}
			catch (Exception)
			{
				//Do Nothing.
			}

			KillTrash();

			PrepareOutlookRestore();
		}

		/// <summary>
		/// Returns the .prf text with PathAndFilenameToPersonalFoldersGMx= turned into
		/// PathAndFilenameToPersonalFolders=&lt;pst path&gt;. A missing source file or a read error
		/// returns an empty string, and PreparingOutlook then skips writing the .prf.
		/// </summary>
		private string ReplaceOutlookProfilePersonalFolders(string prfSrcPath, string pstFnlPath)
		{
			StreamReader reader = null;
			string content = string.Empty;
			string replacement = string.Empty;

			try
			{
				if (File.Exists(prfSrcPath))
				{
					reader = new StreamReader(prfSrcPath);
					content = reader.ReadToEnd();
					replacement = content.Replace("PathAndFilenameToPersonalFoldersGMx=", "PathAndFilenameToPersonalFolders=" + pstFnlPath);
					reader.Close();
					return replacement;
				}
				return string.Empty;
			}
			catch (Exception)
			{
				//Cannot create new prf file!!!, either reasons
				return string.Empty;
			}
		}

		/// <summary>
		/// Writes the text with a trailing line break and marks the file hidden. An existing copy
		/// is deleted first because creating over a hidden file fails on Windows.
		/// </summary>
		private void CreateOutlookPRF(string content, string prfFnlPath)
		{
			StreamWriter prfWriter = null;

			try
			{
				if (File.Exists(prfFnlPath))
				{
					File.Delete(prfFnlPath);
					KillTrash();
				}

				prfWriter = new StreamWriter(prfFnlPath);
				prfWriter.WriteLine(content);
				prfWriter.Flush();
				prfWriter.Close();

				// set attributes to file (make invisible)
				var file = new FileInfo(prfFnlPath);
				file.Attributes |= FileAttributes.Hidden;
			}
			catch (Exception)
			{
				//Do Nothing.
			}
			finally
			{
				KillTrash();
			}
		}

		/// <summary>
		/// File.Copy does not overwrite, so an existing mailbox file is deleted before the copy.
		/// </summary>
		private void CreateOutlookPST(string pstSrcPath, string pstFnlPath)
		{
			try
			{
				if (File.Exists(pstFnlPath))
				{
					File.Delete(pstFnlPath);
					KillTrash();
				}

				File.Copy(pstSrcPath, pstFnlPath);
			}
			catch (Exception)
			{
				//Do Nothing.
			}
			finally
			{
				KillTrash();
			}
		}

		/// <summary>
		/// Sets ImportPRF to the .prf just written; First-Run is deleted for "15" and set to "0"
		/// otherwise. The policy keys get ModifyAccounts = 1, the five Disable* values = 1 and the
		/// Security values. Each key is created if absent and handled in its own try block, and the
		/// numeric strings are stored as DWORDs.
		/// </summary>
		private void MakeOutlookRegistryChanges(string prfFnlPath, string version)
		{
			RegistryKey regKey = null;
			string sRegPath_Setup = string.Format("Software\\Microsoft\\Office\\{0}.0\\Outlook\\Setup", version);
			string sRegPath_PolSetup = string.Format("Software\\Policies\\Microsoft\\Office\\{0}.0\\Outlook\\Setup", version);
			string sRegPath_Options = string.Format("Software\\Policies\\Microsoft\\Office\\{0}.0\\Outlook\\Options", version);
			string sRegPath_Security = string.Format("Software\\Policies\\Microsoft\\Office\\{0}.0\\Outlook\\Security", version);

			try
			{
				regKey = Registry.CurrentUser.CreateSubKey(sRegPath_Setup, RegistryKeyPermissionCheck.ReadWriteSubTree);

				if (version == "15")
				{
					regKey.DeleteValue("First-Run", false);
				}
				else
				{
					regKey.SetValue("First-Run", "0");
				}

				regKey.SetValue("ImportPRF", prfFnlPath, RegistryValueKind.String);
			}
			catch (Exception)
			{
				//Do Nothing.
			}
			finally
			{
				if (regKey != null)
				{
					regKey.Close();
				}
			}

			try
			{
				regKey = Registry.CurrentUser.CreateSubKey(sRegPath_PolSetup, RegistryKeyPermissionCheck.ReadWriteSubTree);

				if (regKey != null)
				{
					regKey.SetValue("ModifyAccounts", "1", RegistryValueKind.DWord);
				}
			}
			catch (Exception)
			{
				//Do Nothing.
			}
			finally
			{
				if (regKey != null)
				{
					regKey.Close();
				}
			}

			try
			{
				regKey = Registry.CurrentUser.CreateSubKey(sRegPath_Options, RegistryKeyPermissionCheck.ReadWriteSubTree);

				if (regKey != null)
				{
					regKey.SetValue("DisableExchange", "1", RegistryValueKind.DWord);
					regKey.SetValue("DisableHTTP", "1", RegistryValueKind.DWord);
					regKey.SetValue("DisableIMAP", "1", RegistryValueKind.DWord);
					regKey.SetValue("DisableOtherTypes", "1", RegistryValueKind.DWord);
					regKey.SetValue("DisablePOP3", "1", RegistryValueKind.DWord);
				}
			}
			catch (Exception)
			{
				//Do Nothing.
			}
			finally
			{
				if (regKey != null)
				{
					regKey.Close();
				}
			}

			try
			{
				regKey = Registry.CurrentUser.CreateSubKey(sRegPath_Security, RegistryKeyPermissionCheck.ReadWriteSubTree);

				if (regKey != null)
				{
					regKey.SetValue("AdminSecurityMode", "3", RegistryValueKind.DWord);
					regKey.SetValue("Level", "2", RegistryValueKind.DWord);
					regKey.SetValue("PromptOOMAddressBookAccess", "2", RegistryValueKind.DWord);
					regKey.SetValue("PromptOOMAddressInformationAccess", "2", RegistryValueKind.DWord);
					regKey.SetValue("PromptOOMAddressUserPropertyFind", "2", RegistryValueKind.DWord);
					regKey.SetValue("PromptOOMFormulaAccess", "2", RegistryValueKind.DWord);
					regKey.SetValue("PromptOOMMeetingTaskRequestResponse", "2", RegistryValueKind.DWord);
					regKey.SetValue("PromptOOMSaveAs", "2", RegistryValueKind.DWord);
					regKey.SetValue("PromptOOMSend", "2", RegistryValueKind.DWord);
					regKey.SetValue("PromptSimpleMAPINameResolve", "2", RegistryValueKind.DWord);
					regKey.SetValue("PromptSimpleMAPIOpenMessage", "2", RegistryValueKind.DWord);
					regKey.SetValue("PromptSimpleMAPISend", "2", RegistryValueKind.DWord);
				}
			}
			catch (Exception)
			{
				//Do Nothing.
			}
			finally
			{
				if (regKey != null)
				{
					regKey.Close();
				}
			}
		}

		/// <summary>
		/// Starts the helper from the application folder if it is present, without waiting for it
		/// to exit. PrepareOutlookRestore does the same with the restore helper.
		/// </summary>
		private void PrepareOutlookChanging()
		{
			string orgFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrepOutlook3264Changing.exe");

			if (File.Exists(orgFile))
			{
				Process.Start(orgFile);
			}
		}

		private void PrepareOutlookRestore()
		{
			string orgFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrepOutlook3264Restore.exe");

			if (File.Exists(orgFile))
			{
				Process.Start(orgFile);
			}

		}

		#endregion
	}
}
