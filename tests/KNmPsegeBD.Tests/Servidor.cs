/*
 * Runs the server executable under mono as a child process for the tests and collects everything
 * it prints on stdout and stderr into one buffer. The constructor picks the port once and starts
 * the process, blocking until the server announces it is listening. Reiniciar reuses that port, so
 * clients built earlier still point at it. Conectar returns a client already logged in on that
 * port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace KNmPsegeBD.Tests
{
    // Starts the stand-in server (stubs/KNmPsegeWCF) with mono on a free port of localhost and keeps what it prints.
    public class Servidor : IDisposable
    {
        public readonly int Puerto;
        /// <summary>
        /// This buffer is never cleared, so after Reiniciar it holds the output of both runs.
        /// </summary>
        readonly StringBuilder salida = new StringBuilder();
        Process proceso;

        public Servidor()
        {
            Puerto = PuertoLibre();
            Arrancar();
        }

        // Ends the server and starts it again on the same port: open sessions are lost.
        public void Reiniciar()
        {
            Dispose();
            Arrancar();
        }

        void Arrancar()
        {
            // This is completed by the first output line starting with Escuchando, which the
            // server prints only after host.Open succeeds, so clients can connect once it fires.
            TaskCompletionSource listo = new TaskCompletionSource();
            proceso = new Process { StartInfo = new ProcessStartInfo("mono", Path.Combine(AppContext.BaseDirectory, "KNmPsegeWCF", "KNmPsegeWCF.exe") + " " + Puerto) { RedirectStandardOutput = true, RedirectStandardError = true } };
            DataReceivedEventHandler guardar = (s, e) =>
            {
                // Output and error events arrive on separate threads, so they append under the
                // same lock that Salida reads under.
                lock (salida) salida.AppendLine(e.Data);
                if (e.Data != null && e.Data.StartsWith("Escuchando")) listo.TrySetResult();
            };
            proceso.OutputDataReceived += guardar;
            proceso.ErrorDataReceived += guardar;
            proceso.Start();
            proceso.BeginOutputReadLine();
            proceso.BeginErrorReadLine();
            // If no ready line appears within 60 seconds, the exception carries all output
            // collected so far.
            if (!listo.Task.Wait(TimeSpan.FromSeconds(60))) throw new InvalidOperationException("El servidor no arrancó: " + Salida);
        }

        public string Salida
        {
            get { lock (salida) return salida.ToString(); }
        }

        static int PuertoLibre()
        {
            // Port 0 makes the OS assign a free port; the listener is stopped at once so the
            // server process can bind that port.
            TcpListener oyente = new TcpListener(IPAddress.Loopback, 0);
            oyente.Start();
            int puerto = ((IPEndPoint)oyente.LocalEndpoint).Port;
            oyente.Stop();
            return puerto;
        }

        public KNmPsege Conectar(string usuario)
        {
            KNmPsege psege = new KNmPsege();
            psege.Set_Appserver("localhost:" + Puerto, "KNmPsegeWCF");
            // The login result is discarded, so a failed login shows up only in later calls.
            psege.ProgramLogin(new object[] { usuario, "clave" }, out _, out _);
            return psege;
        }

        public void Dispose()
        {
            // WaitForExit blocks until the process has ended, so Reiniciar starts the next one
            // only after this one is gone.
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
