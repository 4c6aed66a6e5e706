/*
 * Launches BraladorStandIn.exe under mono as a child process on a loopback port and waits for its
 * first output line to report that it is listening. It then publishes the URL in
 * MITERIA_BRALADOR_URL, and Dispose clears the variable and kills the process. As an xUnit
 * collection fixture, one instance serves every test class in the "Bralador" collection and is
 * disposed after them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace MiteRia.Tests
{
    /// <summary>
    /// Starts the stamping stand-in (stubs/BraladorStandIn, built with this project) on a free
    /// 127.0.0.1 port and points both BRALADOR clients at it with MITERIA_BRALADOR_URL. Shared by
    /// the test classes of the "Bralador" collection, which therefore run one after another.
    /// </summary>
    public sealed class StandInBralador : IDisposable
    {
        public const string Usuario = "usuario", Password = "secreto";
        public readonly string Url;
        readonly Process proceso;
        readonly StringBuilder errores = new StringBuilder();

        public StandInBralador()
        {
            // Port 0 makes the OS choose a free port; the listener stops right after reading it so
            // the child process can bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
            l.Stop();
            // CodeBase is a URI; LocalPath turns it into a file path so the executable is found
            // beside the test assembly.
            string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(StandInBralador).Assembly.CodeBase).LocalPath), "BraladorStandIn.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + Url + " " + Usuario + " " + Password)
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            proceso = Process.Start(psi);
            // stderr is gathered asynchronously under a lock because the handler runs on another
            // thread, while stdout is read synchronously below.
            proceso.ErrorDataReceived += (s, e) => { lock (errores) errores.AppendLine(e.Data); };
            proceso.BeginErrorReadLine();
            // Blocks until the first stdout line; null means output closed, and any line lacking
            // "escuchando" counts as a failed start.
            string linea = proceso.StandardOutput.ReadLine();
            if (linea == null || !linea.Contains("escuchando"))
            {
                // Waiting for the process to exit lets its stderr reach errores before the message
                // is built.
                proceso.WaitForExit(2000);
                throw new InvalidOperationException("BraladorStandIn no arrancó: " + linea + " " + errores);
            }
            Environment.SetEnvironmentVariable("MITERIA_BRALADOR_URL", Url);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MITERIA_BRALADOR_URL", null);
            // Kill throws InvalidOperationException if the process has already exited; that case
            // is ignored so disposal still completes.
            try { proceso.Kill(); proceso.WaitForExit(5000); } catch (InvalidOperationException) { }
            proceso.Dispose();
        }
    }

    [CollectionDefinition("Bralador")]
    public class BraladorCollection : ICollectionFixture<StandInBralador> { }
}
