/*
 * Tests SylaRia's self-update against a real FTP server, run by python3 with pyftpdlib on a free
 * loopback port. The server offers two version files and a gzip archive of a small fixed byte
 * array. WithFtp links the steps: it writes the FTP address and login into the ini through
 * TestPlace, starts the server, passes an initialised SylaRia to the test body and kills the
 * server afterwards. Results appear only after some time, so each test polls the working folder or
 * loyconq.log. It then checks whether the module was unpacked, skipped or rejected.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using Xunit;
using SylaRiaClass = global::SylaRia.SylaRia;

namespace SylaRiaTests
{
    public class UpdateTests
    {
        private static readonly byte[] NewLibrary = { 77, 90, 1, 2, 3, 4, 5, 6, 7, 8, 9, 0 };

        /// <summary>
        /// Каталог FTP-сервера с SylaRia/SylaRiaWin.inf и SylaRia/SylaRiaWin.gz, FTP-сервер из python3-pyftpdlib
        /// </summary>
        private static Process StartFtp(string version, int port, byte[] archive)
        {
            // The server root is a subfolder of the test's current directory, so each TestPlace
            // gets its own files.
            string root = Path.Combine(Directory.GetCurrentDirectory(), "ftp");
            Directory.CreateDirectory(Path.Combine(root, "SylaRia"));
            File.WriteAllText(Path.Combine(root, "SylaRia", "SylaRiaWin.inf"), version + "\n");
            File.WriteAllText(Path.Combine(root, "SylaRia", "LoyUpd.inf"), "0.0.0.1\n");
            // The archive holds NewLibrary, which the newer-version test expects back byte for
            // byte after unpacking.
            using (FileStream file = File.Create(Path.Combine(root, "SylaRia", "SylaRiaWin.gz")))
            using (GZipStream zip = new GZipStream(file, CompressionMode.Compress))
                zip.Write(NewLibrary, 0, NewLibrary.Length);
            // A given archive overwrites the valid one, so a test can serve damaged gzip data
            // under the same name.
            if (archive != null)
                File.WriteAllBytes(Path.Combine(root, "SylaRia", "SylaRiaWin.gz"), archive);
            Process ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + port + " -d " + root + " -u sylaria -P secret") { UseShellExecute = false, RedirectStandardError = true });
            // The server counts as ready once a TCP connection to its port succeeds, checked for
            // up to 10 seconds.
            TestPlace.WaitFor(() =>
            {
                try { using (new TcpClient("127.0.0.1", port)) return true; }
                catch (SocketException) { return false; }
            }, 10);
            return ftp;
        }

        private static string FtpSettings(int port)
        {
            return "Адрес FTP для автообновления и передачи логов = ftp://127.0.0.1:" + port + "\n" +
                "Имя пользователя FTP = sylaria\nПароль пользователя FTP = secret\n";
        }

        /// <summary>
        /// Запуск SylaRia, у которого FTP обновления отдает версию version
        /// </summary>
        private static void WithFtp(string version, Action<SylaRiaClass> check, byte[] archive = null)
        {
            // The port is chosen before TestPlace so the same number goes into the ini and onto
            // the server command line.
            int port = TestPlace.FreePort();
            using (TestPlace place = new TestPlace(FtpSettings(port)))
            using (Process ftp = StartFtp(version, port, archive))
            {
                try
                {
                    check(place.StartSylaRia());
                }
                finally
                {
                    // Killing the server in finally stops a failed assertion from leaving the
                    // python process running. The process and then TestPlace are disposed, in
                    // reverse order of the using statements.
                    ftp.Kill();
                }
            }
        }

        [Fact]
        public void NewerVersionIsDownloadedAndUnpacked()
        {
            WithFtp("1.3.0.0", sylaria =>
            {
                TestPlace.WaitFor(() => sylaria.IsUpdated(), 20);
                Assert.True(sylaria.IsUpdated());
                Assert.Equal(NewLibrary, File.ReadAllBytes("Update\\SylaRiaWin.dll"));
                Assert.Equal("1.3.0.0", File.ReadAllLines("Update\\SylaRiaWin.inf")[0]);
                Assert.Contains("Загружено обновление SylaRiaWin.dll", File.ReadAllText("loyconq.log"));
            });
        }

        [Fact]
        public void OlderVersionIsNotDownloaded()
        {
            WithFtp("1.0.0.0", sylaria =>
            {
                TestPlace.WaitFor(() => File.Exists("Update\\New\\LoyUpd.inf"), 20);
                Assert.True(File.Exists("Update\\New\\SylaRiaWin.inf"));
                Assert.False(sylaria.IsUpdated());
                Assert.False(File.Exists("Update\\SylaRiaWin.dll"));
                Assert.False(File.Exists("Update\\SylaRiaWin.inf"));
            });
        }

        private static bool Logged(string text)
        {
            return File.Exists("loyconq.log") && File.ReadAllText("loyconq.log").Contains(text);
        }

        [Fact]
        public void MalformedVersionIsLoggedAndDoesNotStopTheHost()
        {
            WithFtp("1.3.0.x", sylaria =>
            {
                // A version that does not parse must be logged as an update error while SylaRia
                // still answers a balance request.
                TestPlace.WaitFor(() => Logged("Ошибка обновления"), 20);
                Assert.True(Logged("Ошибка обновления"));
                Assert.False(sylaria.IsUpdated());
                Assert.Equal(1500m, sylaria.Balance(TestPlace.Card));
            });
        }

        [Fact]
        public void CorruptArchiveLeavesNoModuleForTheUpdater()
        {
            WithFtp("1.3.0.0", sylaria =>
            {
                // The served archive is replaced by invalid gzip bytes, so the unpacking error
                // must be logged and no module left in Update.
                TestPlace.WaitFor(() => Logged("Ошибка распаковки SylaRiaWin.gz"), 20);
                Assert.True(Logged("Ошибка распаковки SylaRiaWin.gz"));
                Assert.False(File.Exists("Update\\SylaRiaWin.dll"));
                Assert.False(sylaria.IsUpdated());
            }, new byte[] { 31, 139, 8, 0, 0, 0, 0, 0, 0, 255, 255, 255, 255, 255, 255, 255 });
        }
    }
}
