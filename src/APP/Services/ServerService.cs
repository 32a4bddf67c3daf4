using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.IO;
using VALVAVO.Solvano;

namespace VALVAVO.APP.Services
{
    /// <summary>
    /// Serves the device's REST API (the controllers of this program) on Globals.GetPort(), over
    /// HTTPS with Certificates/server.pfx or over HTTP, and opens the simulator console.
    /// </summary>
    public class ServerService
    {
        private WebApplication? server;

        public void RestartServer()
        {
            StopServer();

            string pfxPath = $"{Environment.CurrentDirectory}{Path.DirectorySeparatorChar}Certificates";
            string pfxFile = $"{pfxPath}{Path.DirectorySeparatorChar}server.pfx";
            if (Globals.UseHttps && !File.Exists(pfxFile))
            {
                new CertificateGenerator().CreateCertificates(pfxPath);
            }

            var builder = WebApplication.CreateBuilder();
            builder.WebHost.ConfigureKestrel(options => options.ListenAnyIP(Globals.GetPort(), listen =>
            {
                if (Globals.UseHttps)
                    listen.UseHttps(pfxFile, "solvano");
            }));
            // Request fields stay optional: the console sends {} for calls without fields.
            builder.Services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);
            server = builder.Build();
            // DisplayController's websocket needs the websocket middleware.
            server.UseWebSockets();
            server.MapControllers();
            server.Start();

            var window = new ActiveWindow();
            Globals.GetLogger().activeWindow = window;
            window.Show();
        }

        public void StopServer()
        {
            if (server == null)
                return;
            // Stopped off the UI thread, so requests still waiting on the dispatcher can finish.
            Task.Run(async () =>
            {
                await server.StopAsync();
                await server.DisposeAsync();
            }).Wait();
            server = null;
        }
    }
}
