/*
 * Builds a separate working folder for one test and makes it the current directory. It writes
 * cards.txt for the processing stub and an ini file that points to that stub on a free loopback
 * port, then starts the stub. StartSylaRia creates and initialises SylaRia after these files
 * exist. The constructor changes the process-wide current directory, so the assembly attribute
 * turns off parallel test runs.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SylaRiaProcessing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SylaRiaTests
{
    /// <summary>
    /// Рабочий каталог теста с sylaria.ini и заглушкой процессинга на свободном порту
    /// </summary>
    public class TestPlace : IDisposable
    {
        /// <summary>
        /// This card number is written to cards.txt with a starting balance of 1500.00.
        /// </summary>
        public const string Card = "2550000000015";
        public const string UrlPath = "/Loyalty/POSProcessing/POSProcessing.asmx";
        public readonly string Folder;
        public readonly int ProcessingPort;
        public Processing Processing;

        public TestPlace(string extraSettings = "", string iniFile = "sylaria.ini")
        {
            // A new GUID for each instance keeps the folders of successive tests apart.
            Folder = Path.Combine(Path.GetTempPath(), "sylaria-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            ProcessingPort = FreePort();
            // The first line gives the percent rate and the second gives the card with its
            // starting balance.
            File.WriteAllText("cards.txt", "percent 5\n" + Card + " 1500.00\n");
            // extraSettings goes ahead of the standard lines, and the file is written as UTF-8
            // without a byte order mark. The default FTP address uses a second free port where
            // nothing is started.
            File.WriteAllText(iniFile, extraSettings +
                "URL процессинга = http://127.0.0.1:" + ProcessingPort + UrlPath + "\n" +
                "Адрес FTP для автообновления и передачи логов = ftp://127.0.0.1:" + FreePort() + "\n" +
                "Время ожидания ответа процессинга, сек. = 5\n" +
                "Идентификатор кассы Партнера = POS1\n" +
                "Период отправки сохраненных операций на процессинг, мин. = 60\n",
                new UTF8Encoding(false));
            StartProcessing();
        }

        public void StartProcessing()
        {
            Processing = new Processing("cards.txt", ProcessingPort, UrlPath);
            Processing.Start();
        }

        public global::SylaRia.SylaRia StartSylaRia()
        {
            global::SylaRia.SylaRia sylaria = new global::SylaRia.SylaRia();
            sylaria.Init();
            return sylaria;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused loopback port, and the listener is stopped at
            // once so the number can go to a server.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void WaitFor(Func<bool> condition, int seconds)
        {
            // Checks every 100 ms for up to the given number of seconds and returns quietly on
            // timeout, so callers must assert the condition again afterwards.
            for (int i = 0; i < seconds * 10 && !condition(); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            Processing.Stop();
        }
    }
}
