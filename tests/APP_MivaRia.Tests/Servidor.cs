/*
 * Runs the app built by Programa.Crea as a test host on a loopback port. Environment variables set
 * when the test assembly loads point the client at that host. Each Arranca call starts a fresh
 * host, and disposing it stops the host.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using WsMivaRia;

namespace APP_MivaRia.Tests
{
    // Arranca el sustituto del web service en 127.0.0.1, con un estado nuevo en cada prueba.
    // El puerto se elige una vez: Variables.URLWS se lee una sola vez por proceso.
    public sealed class Servidor : IAsyncDisposable
    {
        public static readonly int Puerto = PuertoLibre();
        private readonly WebApplication app;

        [ModuleInitializer]
        internal static void Configura()
        {
            // Reading Puerto here runs its static initializer, so the port is picked during module
            // initialization.
            Environment.SetEnvironmentVariable("MIVARIA_URLWS", "http://127.0.0.1:" + Puerto + "/ws_service.asmx/");
            Environment.SetEnvironmentVariable("MIVARIA_URL_LOGO", "http://127.0.0.1:" + Puerto + "/instalaciones_logo/");
        }

        private Servidor(WebApplication app) { this.app = app; }

        public static async Task<Servidor> Arranca()
        {
            var app = Programa.Crea(new[] { "--urls", "http://127.0.0.1:" + Puerto });
            await app.StartAsync();
            return new Servidor(app);
        }

        public async ValueTask DisposeAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }

        private static int PuertoLibre()
        {
            // Binding to port 0 makes the OS pick a free loopback port. The listener is stopped at
            // once so the host can bind that port later.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }
    }
}
