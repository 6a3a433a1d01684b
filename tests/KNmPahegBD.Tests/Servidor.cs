using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

namespace KNmPahegBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server on a free loopback port for the tests, and can stop
    /// and start it again on the same port to make a lost session.
    /// </summary>
    public class Servidor : IDisposable
    {
        public readonly string Puerto;
        public readonly List<string> Lineas = new List<string>();
        Process proceso;

        public Servidor()
        {
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            // The server's path comes from an AssemblyMetadata attribute keyed "AppServer"; Single
            // throws if there is none or more than one.
            string exe = typeof(Servidor).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "AppServer").Value;
            proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Puerto) { RedirectStandardInput = true, RedirectStandardOutput = true });
            var escuchando = new ManualResetEventSlim();
            proceso.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null)
                    return;
                lock (Lineas)
                    Lineas.Add(e.Data);
                // Any output line, such as the listening message printed after the host opens,
                // signals that the server is ready. Lineas keeps lines across restarts.
                escuchando.Set();
            };
            proceso.BeginOutputReadLine();
            Assert.True(escuchando.Wait(TimeSpan.FromSeconds(30)), "the stand-in server did not start");
        }

        public void Detener()
        {
            // Closing standard input ends the server's wait on its input so it stops. WaitForExit
            // makes sure it is gone before Iniciar runs again.
            proceso.StandardInput.Close();
            proceso.WaitForExit();
        }

        public void Reiniciar()
        {
            Detener();
            Iniciar();
        }

        public void Dispose()
        {
            Detener();
        }
    }

    [CollectionDefinition("Servidor")]
    public class ColeccionServidor : ICollectionFixture<Servidor>
    {
    }
}
