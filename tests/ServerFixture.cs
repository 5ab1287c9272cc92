/*
 * Runs the server process for the tests and exposes its address, service name and SQLite file. The
 * constructor picks the port once, so Stop followed by Start restarts the process on the same port
 * and file, as the lost-session test needs. Dispose stops the process and deletes the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KSoConpeBD.Tests
{
    /// <summary>
    /// Inicia con mono el servidor de stubs/KSoConpeWCF en un puerto libre de localhost y un archivo SQLite nuevo
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string Service = "KSoConpeWCF";
        public readonly string DbFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        public readonly string Address;

        private readonly int g_port;
        private Process g_server;

        public ServerFixture()
        {
            // Port 0 makes the system pick a free port, and the listener is stopped right away so
            // the server can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            g_port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Address = "localhost:" + g_port;
            Start();
        }

        public void Start()
        {
            // tests/bin/CONFIGURACION/net10.0 -> stubs/KSoConpeWCF/bin/CONFIGURACION/net48
            DirectoryInfo bin = new DirectoryInfo(AppContext.BaseDirectory);
            // Four Parent steps climb from the test output folder to the repository root, and the
            // configuration folder name is reused so both builds match.
            string exe = Path.Combine(bin.Parent.Parent.Parent.Parent.FullName, "stubs", "KSoConpeWCF", "bin", bin.Parent.Name, "net48", "KSoConpeWCF.exe");

            g_server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {g_port} {Service} \"{DbFile}\"") { RedirectStandardOutput = true });
            // The server prints one line once its host is open, so reading that line waits for
            // startup. Null means the process ended before printing.
            if (g_server.StandardOutput.ReadLine() == null)
            {
                throw new InvalidOperationException("The stand-in server did not start: " + exe);
            }
        }

        public void Stop()
        {
            g_server.Kill();
            g_server.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
            File.Delete(DbFile);
        }
    }
}
