/*
 * Keeps the user's proxy settings in an encrypted XML file at ClientPaths.ProxySetupFile and turns
 * them into a WebProxy. EnsureUserProxyDataFileExists creates the file with defaults on demand,
 * and the value constructor and both file methods call it first. GetProxyValuesFromFile loads the
 * properties from the file, and PersistUserProxyDataValues writes them back. Both rebuild Proxy
 * the same way: null when the proxy is off, otherwise address and port, with credentials only when
 * authentication is on.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Xml.Linq;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.ObviVan.BusinessLogic.Factory;
using RALBETO.Client.ObviVan.Resources;

namespace RALBETO.Client.ObviVan.BusinessLogic.Core
{
	public class UserProxyDataHandler
	{
		#region Constructors

		/// <summary>
		/// Leaves every setting at its default and Proxy null without touching the file;
		/// GetProxyValuesFromFile can fill them later.
		/// </summary>
		public UserProxyDataHandler()
		{
			Proxy = null;
		}

		/// <summary>
		/// ctor
		/// </summary>
		public UserProxyDataHandler(bool useProxy, string proxyIp, long proxyPort, bool useAuthentication,
									string proxyCredentialsUsername, string proxyCredentialsPassword, string proxyDomain)
		{
			UseProxy = useProxy;
			ProxyIp = proxyIp;
			ProxyPort = proxyPort;
			UseAuthentication = useAuthentication;
			ProxyCredentialsUsername = proxyCredentialsUsername;
			ProxyCredentialsPassword = proxyCredentialsPassword;
			ProxyDomain = proxyDomain;

			// The values are held only in memory; they reach the file only through
			// PersistUserProxyDataValues. Here the file is just made to exist.
			Proxy = null;

			EnsureUserProxyDataFileExists();
		}

		#endregion

		#region Properties

		public bool ProxyFileExists
		{
			get { return File.Exists(ClientPaths.Instance.ProxySetupFile); }
		}

		/// <summary>
		/// Gets a reference to the users webproxy object.
		/// </summary>
		public WebProxy Proxy { get; set; }

		/// <summary>
		/// Gets the user proxy credentials password
		/// </summary>
		public string ProxyCredentialsPassword { get; private set; }

		/// <summary>
		/// Gets the user proxy credentials username
		/// </summary>
		public string ProxyCredentialsUsername { get; private set; }

		/// <summary>
		/// Gets the user proxy domain
		/// </summary>
		public string ProxyDomain { get; private set; }

		/// <summary>
		/// Gets the user proxy ip
		/// </summary>
		public string ProxyIp { get; private set; }

		/// <summary>
		/// Gets the user proxy port
		/// </summary>
		public long ProxyPort { get; private set; }

		/// <summary>
		/// Gets if the user proxy uses a authentication
		/// </summary>
		public bool UseAuthentication { get; private set; }

		/// <summary>
		/// Gets if the user uses a proxy
		/// </summary>
		public bool UseProxy { get; private set; }
		#endregion

		#region Methods

		/// <summary>
		/// Checks to see if a proxy is setup for the file, if not create one.
		/// </summary>
		public bool EnsureUserProxyDataFileExists()
		{
			// Returns true at once when the file exists. Otherwise it writes the encrypted default
			// document and returns whether the file now exists. A failure shows an error dialog
			// and is logged, and the method still returns the existence check instead of throwing.
			var defaultContents = "";

			try
			{
				if (ProxyFileExists)
				{
					return true;
				}

				defaultContents = CreateUserProxyDataXElementString();
				FileIoHelper.PersistProxyFile(defaultContents); // create proxy file with default data

				return ProxyFileExists;
			}
			catch (Exception ex)
			{
				DialogFactory.CreateErrorDialog(
					messagetext: GlobalRsrc.ProxyHandler_CheckSetupProxyDirErrorMessage,
					exception: ex,
					exLabel: "PXH:0001",
					enableShowException: true).Show();

				LoggingService.Instance.GetLogger(typeof(UserProxyDataHandler)).LogE(GlobalRsrc.ProxyHandler_CheckSetupProxyDirErrorMessage, ex);
			}

			return ProxyFileExists;
		}

		/// <summary>
		/// Gets the users setup proxy details.
		/// </summary>
		public void GetProxyValuesFromFile()
		{
		    var file = (EnsureUserProxyDataFileExists())
		        ? File.ReadAllText(ClientPaths.Instance.ProxySetupFile)
		        : "";
            // An empty file, or one that could not be ensured, leaves every property as it was.
            if (file.IsBlank()) { return; }
			file = Encryption.DecryptString(file);

			// Descendants() yields the root and its children, and Elements() of those yields the
			// root's children, so each setting element is visited once. Unknown names are ignored,
			// and missing ones leave their property unchanged.
			foreach (var e in XDocument.Parse(file).Descendants().Elements())
			{
				switch (e.Name.LocalName)
				{
					case "ip":
						ProxyIp = e.Attribute("value").GetValue();
						break;
					case "port":
						// A blank port becomes 0, e.g. "" gives 0 and "8080" gives 8080.
						ProxyPort = e.Attribute("value").GetValue().IsBlank() ? 0 : e.Attribute("value").GetValue<long>();
						break;
					case "enable":
						UseProxy = e.Attribute("value").GetValue<bool>();
						break;
					case "useAuth":
						UseAuthentication = e.Attribute("value").GetValue<bool>();
						break;
					case "user":
						ProxyCredentialsUsername = e.Attribute("value").GetValue();
						break;
					case "password":
						ProxyCredentialsPassword = e.Attribute("value").GetValue();
						break;
					case "domain":
						ProxyDomain = e.Attribute("value").GetValue();
						break;
				}
			}

			if (UseProxy)
			{
				// The port is narrowed to int for WebProxy; with a blank domain the two-argument
				// NetworkCredential is used.
				Proxy = new WebProxy(ProxyIp, (int) ProxyPort);
				if (UseAuthentication)
				{
					Proxy.Credentials = ProxyDomain.IsBlank()
											? new NetworkCredential(ProxyCredentialsUsername, ProxyCredentialsPassword)
											: new NetworkCredential(ProxyCredentialsUsername, ProxyCredentialsPassword, ProxyDomain);
				}
			}
			else
			{
				Proxy = null;
			}
		}

		/// <summary>
		/// Persists the user proptery proxy data values / fields to proxy data file.
		/// </summary>
		public void PersistUserProxyDataValues()
		{
			// Only settings whose element already exists in the file are updated; none are added.
			// Booleans are written as "1" or "0", and the document is re-encrypted and saved
			// before Proxy is rebuilt.
			var file = (EnsureUserProxyDataFileExists())
						? File.ReadAllText(ClientPaths.Instance.ProxySetupFile)
						: "";

			var doc = XDocument.Parse(Encryption.DecryptString(file));

			try
			{
				foreach (XElement current in doc.Descendants().Elements())
				{
					switch (current.Name.LocalName)
					{
						case "ip":
							current.Attribute("value").SetValue(ProxyIp);
							break;
						case "port":
							current.Attribute("value").SetValue(ProxyPort.ToString());
							break;
						case "enable":
							current.Attribute("value").SetValue(UseProxy ? "1" : "0");
							break;
						case "useAuth":
							current.Attribute("value").SetValue(UseAuthentication ? "1" : "0");
							break;
						case "user":
							current.Attribute("value").SetValue(ProxyCredentialsUsername);
							break;
						case "password":
							current.Attribute("value").SetValue(ProxyCredentialsPassword);
							break;
						case "domain":
							current.Attribute("value").SetValue(ProxyDomain);
							break;
					}
				}

				FileIoHelper.PersistProxyFile(Encryption.EncryptString(doc.ToString()));

				if (UseProxy)
				{
					Proxy = new WebProxy(ProxyIp, (int) ProxyPort);

					if (UseAuthentication)
					{
						Proxy.Credentials =
							ProxyDomain.IsBlank()
								? new NetworkCredential(ProxyCredentialsUsername, ProxyCredentialsPassword)
								: new NetworkCredential(ProxyCredentialsUsername, ProxyCredentialsPassword, ProxyDomain);
					}
				}
				else
				{
					Proxy = null;
				}
			}
			catch (Exception ex)
			{
				// Errors raised inside the try are logged with the file path and rethrown to the
				// caller.
				LoggingService.Instance.GetLogger(typeof(UserProxyDataHandler)).LogE("Error while attempting to persist new user proxy data to proxy file at path: " + ClientPaths.Instance.ProxySetupFile, ex);
				throw;
			}

		}

		/// <summary>
		/// Creates the users proxy data file
		/// </summary>
		private string CreateUserProxyDataXElementString()
		{
			// Builds the default document with proxy off, authentication off and every text value
			// empty. It is returned already encrypted so it can be saved as is.
			return Encryption.EncryptString(
				new XDocument(
					new XDeclaration("1.0", "utf-8", "yes"),
					new XElement("proxy",
						new XElement("enable", new XAttribute("value", "0")),
						new XElement("ip", new XAttribute("value", "")),
						new XElement("port", new XAttribute("value", "")),
						new XElement("useAuth", new XAttribute("value", "0")),
						new XElement("user", new XAttribute("value", "")),
						new XElement("password", new XAttribute("value", "")),
						new XElement("domain", new XAttribute("value", "")))).ToString());
		}

		#endregion
	}
}
