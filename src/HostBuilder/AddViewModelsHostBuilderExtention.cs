/*
 * Registers the stores, view models and router on the host. The stores are singletons, so all
 * consumers share one navigation state, one modal state and one account. Most view models are
 * transient, so each resolution builds a new one. BackupViewModel and the diagnostic service are
 * singletons and live as long as the container.
 */
using Evnovik.Tool.Router;
using Evnovik.Tool.Services;
using Evnovik.Tool.Stores;
using Evnovik.Tool.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Evnovik.Tool.Helpers;
using System.Collections.Generic;

namespace Evnovik.Tool.HostBuilder
{
	public static class AddViewModelsHostBuilderExtention
	{
		public static IHostBuilder AddViewModels(
			this IHostBuilder hostBuilder)
		{
			hostBuilder.ConfigureServices(services =>
			{
				services.AddSingleton<NavigationStore>();
				services.AddSingleton<ModalNavigationStore>();
				services.AddSingleton<AccountStore>();

				services.AddTransient<LoginViewModel>();
				services.AddTransient<HomeViewModel>();
				services.AddTransient<ConfirmationViewModel>();
				services.AddTransient<DatabaseOperationViewModel>();
				services.AddTransient<RestoreViewModel>();
				services.AddTransient<GreenTelvidorIntegrationViewModel>();
				services.AddTransient<DiagnosticViewModel>(); 

				services.AddSingleton<IDiagnosticService, DiagnosticService>();
				services.AddSingleton<BackupViewModel>();

				// The router knows three route keys. Each service gets a factory delegate instead
				// of an instance, so a transient view model is built fresh on every factory call.
				// ConfirmationView goes through the modal store rather than the main navigation
				// store.
				services.AddSingleton<ViewModelRouter>(s => new ViewModelRouter(
					new Dictionary<string, INavigationService>()
					{
						{"LoginView",  new NavigationService<LoginViewModel>(
							s.GetRequiredService<NavigationStore>(),() => s.GetRequiredService<LoginViewModel>())},
						{"HomeView",  new NavigationService<HomeViewModel>(
							s.GetRequiredService<NavigationStore>(),() => s.GetRequiredService<HomeViewModel>())},
						{"ConfirmationView",  new ModalNavigationService<ConfirmationViewModel>(
							s.GetRequiredService<ModalNavigationStore>(),() => s.GetRequiredService<ConfirmationViewModel>())}
					}));
			});

			return hostBuilder;
		}
	}
}
