using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

namespace RALBETO.Tests.Data
{
    /// <summary>
    /// Starts stubs/TestPortal on a free loopback port (under Mono: "mono TestPortal.exe port") and
    /// points the client's appSettings (web API, documents and web site) at it before any repository reads them.
    /// </summary>
    public sealed class PortalFixture : IDisposable
    {
        private readonly List<Process> _started = new List<Process>();

        public PortalFixture()
        {
            BaseUri = Start(null);
            SetSetting("WebApiBaseUri", BaseUri + "api/");
            SetSetting("DocumentServerBaseUrl", BaseUri + "docs/");
            SetSetting("WebSiteBaseUri", BaseUri);
            SetSetting("UseAuthentication", "false");
        }

        public string BaseUri { get; }

        /// <summary>Starts another portal, optionally checking signatures with the secret; returns its base address.</summary>
        public string Start(string secret)
        {
            var port = FreePort();
            var exe = FindPortal();
            var args = port + (secret == null ? "" : " --secret " + secret);
            var mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(exe)
            };
            var process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            _started.Add(process);
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, port);
                        return $"http://127.0.0.1:{port}/";
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("TestPortal did not start on port " + port);
        }

        /// <summary>
        /// Writes the key into the test assembly's .dll.config and reloads appSettings, so that
        /// ConfigurationManager.AppSettings (read by Settings and ClientUri on each call) sees it.
        /// </summary>
        public static void SetSetting(string key, string value)
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            var config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            // Mono's RefreshSection keeps the configuration it has cached (Process.Start already
            // loaded it): drop the cache so that the next read loads the file again.
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            system?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(system, null);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The build leaves stubs/TestPortal/bin/<configuration>/net48/TestPortal.exe in the tree.
        private static string FindPortal()
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(PortalFixture).Assembly.CodeBase).LocalPath));
            for (; dir != null; dir = dir.Parent)
            {
                var bin = Path.Combine(dir.FullName, "stubs", "TestPortal", "bin");
                if (!Directory.Exists(bin)) continue;
                var exe = Directory.GetFiles(bin, "TestPortal.exe", SearchOption.AllDirectories)
                    .OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault();
                if (exe != null) return exe;
            }
            throw new FileNotFoundException("stubs/TestPortal/bin/.../TestPortal.exe not found; build stubs/TestPortal first");
        }

        public void Dispose()
        {
            foreach (var process in _started)
            {
                try
                {
                    if (!process.HasExited) process.Kill();
                }
                catch (InvalidOperationException)
                {
                }
                process.Dispose();
            }
        }
    }

    [CollectionDefinition("Portal")]
    public class PortalCollection : ICollectionFixture<PortalFixture>
    {
    }
}
