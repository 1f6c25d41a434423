/*
 * Gives each test a fresh temporary folder and clears the server and print-spooler registry keys
 * before and after it. Test parallelization is switched off for the whole assembly because every
 * test shares these keys and the process environment.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace taldario.PDFCreator.Server.Tests
{
    /// <summary>
    /// The registry key the server and its license checker use, and a temporary folder; both are
    /// removed when the test ends.
    /// </summary>
    public class TestEnvironment : IDisposable
    {
        public const string ServerRegistryPath = @"Software\taldario\PDFCreator Server";

        public TestEnvironment()
        {
            Folder = Path.Combine(Path.GetTempPath(), "taldario-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            DeleteRegistryKeys();
        }

        public string Folder { get; private set; }

        public static int FreePort()
        {
            // Binding to port 0 lets the OS pick a free port, which is read back and released for
            // the caller to use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void SetServerValue(string name, string value)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(ServerRegistryPath))
                key.SetValue(name, value);
        }

        public virtual void Dispose()
        {
            DeleteRegistryKeys();
            Directory.Delete(Folder, true);
        }

        private static void DeleteRegistryKeys()
        {
            // Passing false keeps DeleteSubKeyTree from throwing when the key does not exist.
            Registry.LocalMachine.DeleteSubKeyTree(ServerRegistryPath, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Control\Print", false);
        }
    }
}
