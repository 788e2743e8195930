/*
 * Provides what the service tests run against: a loopback SMTP server and an HTTP listener that
 * record what they receive, a child process serving a temporary data folder, and a helper that
 * invokes one private Service1 method by reflection. Each listener binds in its constructor and
 * serves from a background thread. That thread ends when Dispose closes the socket and the
 * blocking accept throws. Received data goes into a public list. The serving thread adds to it
 * under a lock on that list, and WaitFor copies it under the same lock. FreePort and MakePfx are
 * static helpers used by HttpRequestListener and SdiStandIn.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using SMART.AlertsService;
using Xunit;

namespace SMART.Tests
{
    /// <summary>Runs one of Service1's own private steps, as its timers do.</summary>
    public static class ServiceSteps
    {
        /// <summary>
        /// Looks up a non-public instance method by name and invokes it with no arguments, on the
        /// given service or on a fresh Service1. A misspelled step fails here because GetMethod
        /// returns null.
        /// </summary>
        public static void Run(string step, Service1 service = null)
        {
            service = service ?? new Service1();
            // An exception thrown inside the step reaches the test wrapped in a
            // TargetInvocationException.
            typeof(Service1).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
        }
    }

    /// <summary>A minimal SMTP server on 127.0.0.1 that keeps every message it receives (raw text).</summary>
    public sealed class SmtpListener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free loopback port. Port reads the actual one from
        /// LocalEndpoint after Start has run in the constructor.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Each entry is one message after DATA, with lines ended by AppendLine's
        /// Environment.NewLine rather than the wire CRLF.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public SmtpListener()
        {
            listener.Start();
            // Clients are served one at a time on this thread. Any exception ends the loop and the
            // thread, including the one AcceptTcpClient throws after Dispose stops the listener.
            new Thread(() =>
            {
                try { while (true) Serve(listener.AcceptTcpClient()); }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Speaks just enough SMTP for a client to deliver: a 220 greeting, then 250 to every
        /// command except DATA and QUIT, with no checking of addresses or command order.
        /// </summary>
        void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
            {
                writer.WriteLine("220 localhost SMTP test listener");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // The verb is the first four characters upper-cased, so "ehlo localhost" gives
                    // "EHLO". A line shorter than four characters, such as "NO", is compared whole
                    // and gets 250.
                    string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    if (verb == "DATA")
                    {
                        writer.WriteLine("354 end with <CRLF>.<CRLF>");
                        var message = new StringBuilder();
                        // Reads up to the lone "." terminator. A line starting ".." loses its
                        // first dot, undoing dot-stuffing, so "..x" is stored as ".x".
                        while ((line = reader.ReadLine()) != null && line != ".")
                            message.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                        // The lock pairs with WaitFor's, because the test thread reads the list
                        // while this thread adds to it.
                        lock (Messages) Messages.Add(message.ToString());
                        writer.WriteLine("250 queued");
                    }
                    else if (verb == "QUIT") { writer.WriteLine("221 bye"); return; }
                    else writer.WriteLine("250 OK");
                }
            }
        }

        /// <summary>Waits until at least count messages have arrived (SmtpClient.Send returns after the server's reply).</summary>
        public List<string> WaitFor(int count, int timeoutMs = 10000)
        {
            // Polls every 50 ms. On timeout it still returns whatever has arrived, so WaitFor(6,
            // 1500) with five messages returns five after about 1.5 s, and the caller's count
            // check does the failing.
            var until = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < until)
            {
                lock (Messages) if (Messages.Count >= count) break;
                Thread.Sleep(50);
            }
            // Returns a copy made under the lock, so later arrivals do not change the caller's
            // list.
            lock (Messages) return new List<string>(Messages);
        }

        /// <summary>
        /// Stopping the listener makes the blocked AcceptTcpClient throw, which ends the background
        /// thread.
        /// </summary>
        public void Dispose() => listener.Stop();
    }

    /// <summary>An HttpListener on a free 127.0.0.1 port answering 200 and keeping each request body.</summary>
    public sealed class HttpRequestListener : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly List<string> Bodies = new List<string>();
        public readonly string Url;

        public HttpRequestListener()
        {
            // FreePort releases the port before HttpListener binds it. HttpListener prefixes must
            // end with a slash, and Url is also the address clients send to.
            Url = "http://127.0.0.1:" + RemoteServicesStandIn.FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // The whole body is read as UTF-8 and stored before the 200 goes out, so a
                        // caller whose request has completed finds its body in Bodies.
                        var context = listener.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                            lock (Bodies) Bodies.Add(reader.ReadToEnd());
                        context.Response.StatusCode = 200;
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Closing makes the blocked GetContext throw, which ends the serving thread.
        /// </summary>
        public void Dispose() => listener.Close();
    }

    /// <summary>The remote-services stand-in (stubs/RemoteServices, built with the solution) on a 127.0.0.1 port
    /// (a free one unless given), serving a temporary data folder that the test writes.</summary>
    public sealed class RemoteServicesStandIn : IDisposable
    {
        /// <summary>
        /// Data is a fresh folder under the temp path, made unique per instance by a 32-hex-digit
        /// GUID. Dispose deletes it together with everything the test wrote.
        /// </summary>
        public readonly string Url, Data = Path.Combine(Path.GetTempPath(), "smart-remote-" + Guid.NewGuid().ToString("N"));
        readonly Process process;

        public RemoteServicesStandIn(int port = 0)
        {
            if (port == 0) port = FreePort();
            Url = "http://127.0.0.1:" + port;
            Directory.CreateDirectory(Data);
            // Searches the RemoteServices folder beside the test output and the stub's bin folder,
            // recursively, and takes the most recently written RemoteServices.exe, so a newer
            // build wins over an older one. If neither folder has one, the throw expression fails
            // the constructor.
            string exe = new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "RemoteServices"), Path.Combine(TestDb.RepoRoot, "stubs", "RemoteServices", "bin") }
                .Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d, "RemoteServices.exe", SearchOption.AllDirectories))
                .OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault() ?? throw new FileNotFoundException("RemoteServices.exe not built: build SMART.sln");
            // Runs the exe under mono with the port and data folder. Standard output is redirected
            // so the readiness line can be read.
            process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --port {port} --data \"{Data}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the child prints its first line, so requests made after construction
            // find it listening. Any other first line, or none, fails the test.
            Assert.StartsWith("RemoteServices listening", process.StandardOutput.ReadLine());
        }

        /// <summary>A 127.0.0.1 port free at the time of the call.</summary>
        public static int FreePort()
        {
            // Binds port 0 so the OS assigns a port, then reads that port and releases it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Writes a data file: a string as it is, anything else as JSON.</summary>
        public void Write(string relative, object value)
        {
            // relative may include subfolders, which are created. A string value is written
            // verbatim, so JSON text passed as a string is not encoded twice; any other object
            // goes through Json.NET.
            string file = Path.Combine(Data, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, value as string ?? JsonConvert.SerializeObject(value));
        }

        /// <summary>A self-signed certificate in a PFX with the legacy encryption Mono reads.</summary>
        public static void MakePfx(string pfx, string name, string password)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(pfx));
            string pem = pfx + ".pem";
            // The first openssl call writes an unencrypted key (-nodes) and a 30-day self-signed
            // certificate beside the target. The second packs both into the PFX under the given
            // password, after which the two intermediate files are removed.
            Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 30 -subj \"/CN={name}\" -keyout \"{pem}\" -out \"{pem}.crt\"");
            Run("openssl", $"pkcs12 -export -in \"{pem}.crt\" -inkey \"{pem}\" -out \"{pfx}\" -passout pass:{password} -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            File.Delete(pem);
            File.Delete(pem + ".crt");
        }

        static void Run(string file, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Standard error is read to the end before WaitForExit so a child that fills the
                // pipe cannot block forever. On a non-zero exit the text becomes the assertion
                // message.
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, file + " " + args + ": " + err);
            }
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            process.Dispose();
            Directory.Delete(Data, true);
        }
    }
}
