using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace LocalService.Tests
{
    /// <summary>
    /// Starts the built service as the README does (start.sh, under mono-service) on a card file of
    /// its own, and stops it with SIGTERM as a service manager would.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        /// <summary>The one sector of the test card whose key A is not FFFFFFFFFFFF.</summary>
        public const int LockedSector = 15;
        public const string LockedKey = "a0a1a2a3a4a5";

        private readonly Process service;

        public ServiceFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "start.sh")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            string cardFile = Path.Combine(Path.GetTempPath(), "simcard-tests.bin");
            File.WriteAllBytes(cardFile, TestCard());

            var start = new ProcessStartInfo("bash", "\"" + Path.Combine(root, "start.sh") + "\"") { UseShellExecute = false };
            start.EnvironmentVariables["SIMCARD_FILE"] = cardFile;
            service = Process.Start(start);
            WaitForPort(19235);
            WaitForPort(19236);
        }

        /// <summary>
        /// A blank Mifare 1K card (trailers FFFFFFFFFFFF FF078069 FFFFFFFFFFFF) and three empty
        /// tracks, with key A of LockedSector set to LockedKey.
        /// </summary>
        private static byte[] TestCard()
        {
            byte[] card = new byte[64 * 16 + 3 * 128];
            byte[] trailer = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x07, 0x80, 0x69, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            for (int sector = 0; sector < 16; sector++)
            {
                trailer.CopyTo(card, (sector * 4 + 3) * 16);
            }
            for (int i = 0; i < 6; i++)
            {
                card[(LockedSector * 4 + 3) * 16 + i] = Convert.ToByte(LockedKey.Substring(i * 2, 2), 16);
            }
            return card;
        }

        private void WaitForPort(int port)
        {
            for (DateTime end = DateTime.Now.AddSeconds(60); DateTime.Now < end && !service.HasExited; Thread.Sleep(200))
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                }
            }
            throw new Exception("the service does not listen on port " + port);
        }

        public void Dispose()
        {
            Process.Start("kill", "-TERM " + service.Id).WaitForExit();
            if (!service.WaitForExit(20000))
            {
                service.Kill();
                throw new Exception("the service did not stop on SIGTERM");
            }
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
