/*
 * Composes the application: a generic host registers the view models, the main window bound to
 * MainViewModel, two Refit HTTP clients for the vendor's web and panel services, and the
 * PostgreSQL service. On startup the host is started, TLS 1.2 is forced, the router shows the
 * login screen, and only then is the window displayed.
 */
using System;
using System.Windows;

using Evnovik.Tool.ApiServices;
using Evnovik.Tool.Helpers;
using Evnovik.Tool.HostBuilder;
using Evnovik.Tool.Router;
using Evnovik.Tool.Services;
using Evnovik.Tool.ViewModels;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Refit;

namespace Evnovik.Tool;
/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Owns the service container built in the constructor; OnStartup starts it before resolving
    /// anything from it.
    /// </summary>
    private readonly IHost _host;
    private const string WebEvnovikUri = "https://web.posvendor.example";
    private const string PanelEvnovikUri = "https://panel.posvendor.example";


    public App()
    {
        _host = Host.CreateDefaultBuilder()
                    .AddViewModels()
                    .ConfigureServices((context, services) =>
                    {

                        services.AddSingleton<MainViewModel>();
                        // The window is created by the container, so it receives the same
                        // MainViewModel singleton as its DataContext.
                        services.AddSingleton(s => new MainWindow()
                        {
                            DataContext = s.GetRequiredService<MainViewModel>()
                        });

                        services.AddRefitClient<IWebEvnovikService>()
                        .ConfigureHttpClient(t =>
                        {
                            t.BaseAddress = new Uri(context.Configuration["WebEvnovikUri"] ?? WebEvnovikUri);

                            // Clearing first means the server and organisation codes read from
                            // Helper appear exactly once each time the client is configured.
                            t.DefaultRequestHeaders.Clear();
                            t.DefaultRequestHeaders.Add("api-token", Helper.GetServerCode());
                            t.DefaultRequestHeaders.Add("org-code", Helper.GetOrgCode());
                        });

                        services.AddRefitClient<IPanelEvnovikService>()
                        .ConfigureHttpClient(t =>
                        {
                            // The panel client sends no default headers; only the base address is
                            // set.
                            t.BaseAddress = new Uri(context.Configuration["PanelEvnovikUri"] ?? PanelEvnovikUri);
                        });

                        services.AddSingleton<IPgService, PgService>();


                    }).Build();
    }

    protected override async void OnStartup(StartupEventArgs e)
    {
        await _host.StartAsync();

        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

        var router = _host.Services.GetRequiredService<ViewModelRouter>();

        // Navigation happens before Show, so the window opens already on the login screen.
        await router.AsyncNavigation("LoginView");

        var mainWindow = _host.Services.GetRequiredService<MainWindow>();
        mainWindow.Show();

        base.OnStartup(e);
    }
}
