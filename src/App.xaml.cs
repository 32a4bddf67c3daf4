/*
 * Sets up a dependency container, then starts a server service through it, and later stops that
 * same service. StartSolvano registers the services and builds the provider before resolving the
 * server service and restarting it; StopSolvano resolves the same singleton from that provider to
 * stop it.
 */
using VALVAVO.APP.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;

namespace VALVAVO
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // Servicios disponibles en toda la aplicación
        public static ServiceProvider ServiceProvider;
        public App()
        {
        }

        public void StartSolvano()
        {
            // This must run before Init, because Init resolves from the ServiceProvider that
            // LoadDependencies assigns.
            LoadDependencies();
            Init();
        }

        public void StopSolvano()
        {
            // Requires StartSolvano to have run first, or ServiceProvider is null and this
            // throws.
            var serverService = (ServerService)ServiceProvider.GetService(typeof(ServerService));
            serverService.StopServer();
        }

        private void Init()
        {
            var serverService = (ServerService)ServiceProvider.GetService(typeof(ServerService));
            serverService.RestartServer();
        }

        private void LoadDependencies()
        {
            // As a singleton, StopSolvano resolves the same instance that Init restarted.
            Services.AddSingleton<ServerService>();
            Services.AddScoped<Microsoft.AspNetCore.Http.IHttpContextAccessor, Microsoft.AspNetCore.Http.HttpContextAccessor>();
            // The built provider reflects only registrations made so far, so services added to
            // Services afterwards are not resolvable from it.
            ServiceProvider = Services.BuildServiceProvider();
        }

        public static ServiceCollection Services { get; set; } = new ServiceCollection();
    }
}
