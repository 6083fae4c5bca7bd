/*
 * Starts a temporary MariaDB server for one test and removes it afterwards. The constructor
 * creates a unique data directory, initialises it, picks a free loopback port, launches the server
 * and waits for its socket, then creates the ape database and user as root. Sql and the setup both
 * go through the local socket as root, while the host connects over TCP with the credentials in
 * Parameters. Dispose kills the server and deletes the directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Talvotra.Tests.WebModule.Dbd
{
    /// <summary>
    /// A throw-away MariaDB server (Debian's mariadbd) on a free loopback port, with the database
    /// "ape" and its user ape/pw.
    /// </summary>
    public sealed class MariaDb : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps parallel servers in separate directories.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "talvotra-mariadb-" + Guid.NewGuid().ToString("N"));
        readonly Process server;
        public readonly int Port;
        /// <summary>
        /// Connection string for the ape user over TCP on the chosen port.
        /// </summary>
        public string Parameters { get { return "Server=127.0.0.1;Port=" + Port + ";Database=ape;Uid=ape;Pwd=pw"; } }

        public MariaDb()
        {
            Directory.CreateDirectory(dir);
            Run("mariadb-install-db", "--no-defaults --datadir=" + dir + "/data --user=root --auth-root-authentication-method=normal --skip-test-db");
            // Binding port 0 lets the system pick a free port, which is read back and released for
            // the server to use.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            server = Process.Start(new ProcessStartInfo("mariadbd", "--no-defaults --datadir=" + dir + "/data --socket=" + dir + "/sock --port=" + Port
                + " --bind-address=127.0.0.1 --skip-name-resolve --user=root --pid-file=" + dir + "/pid --log-error=" + dir + "/err.log") { UseShellExecute = false });
            // Waits up to 100 × 100 ms, that is 10 s, for the server's socket file to appear.
            for (int i = 0; i < 100 && !File.Exists(dir + "/sock"); i++) Thread.Sleep(100);
            Run("mariadb", "--no-defaults -S " + dir + "/sock -uroot -e \"CREATE DATABASE ape; CREATE USER ape@'127.0.0.1' IDENTIFIED BY 'pw'; GRANT ALL ON ape.* TO ape@'127.0.0.1';\"");
        }

        /// <summary>Runs the statements as root through the server's socket; returns the output (tab-separated, no headers).</summary>
        public string Sql(string statements)
        {
            // -N drops column names and -B gives tab-separated output. Double quotes are escaped
            // to fit inside the quoted -e argument, and Trim removes the trailing newline so a
            // single value compares as plain text.
            return Run("mariadb", "--no-defaults -S " + dir + "/sock -uroot -N -B ape -e \"" + statements.Replace("\"", "\\\"") + "\"").Trim();
        }

        static string Run(string file, string args)
        {
            // Runs a client tool and returns its standard output. A non-zero exit code throws with
            // the tool's error text.
            using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                string output = p.StandardOutput.ReadToEnd();
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException(file + ": " + error);
                return output;
            }
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException if the process has already exited, which is
            // ignored here.
            try { server.Kill(); server.WaitForExit(10000); } catch (InvalidOperationException) { }
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
}
