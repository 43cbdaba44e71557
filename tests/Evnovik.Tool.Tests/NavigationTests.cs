/*
 * Drives the login and confirmation flows through the application's own DI host, with a fake panel
 * HTTP handler behind the Refit client for IPanelEvnovikService. The constructor registers the
 * view models, points the Refit client at PanelHandler, and swaps in a HomeViewModel that needs no
 * Windows registry. Tests navigate with ViewModelRouter, then inspect NavigationStore,
 * ModalNavigationStore and AccountStore. PanelHandler counts its requests, so a test can tell
 * whether a login attempt reached the panel at all.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Evnovik.Tool.ApiServices;
using Evnovik.Tool.HostBuilder;
using Evnovik.Tool.Router;
using Evnovik.Tool.Stores;
using Evnovik.Tool.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Refit;

namespace Evnovik.Tool.Tests;

public class NavigationTests
{
    /// <summary>
    /// The panel: it knows one user, refuses any other pair, and is out of reach for "offline".
    /// </summary>
    private sealed class PanelHandler : HttpMessageHandler
    {
        /// <summary>
        /// Counts every request, including the ones that end in a thrown exception.
        /// </summary>
        public int Calls { get; private set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Calls++;
            // The request body must be JSON with a "username" property. GetProperty throws if the
            // property is absent.
            var body = JsonDocument.Parse(await request.Content!.ReadAsStringAsync(cancellationToken)).RootElement;
            var userName = body.GetProperty("username").GetString();
            // Throwing rather than returning a status code imitates an unreachable server.
            if (userName == "offline")
            {
                throw new HttpRequestException("No route to host");
            }

            // Only the pair tech/secret gets 200 with the account payload. Any other pair gets 401
            // with the error text that the login screen is expected to show.
            var known = userName == "tech" && body.GetProperty("password").GetString() == "secret";
            return new HttpResponseMessage(known ? HttpStatusCode.OK : HttpStatusCode.Unauthorized)
            {
                RequestMessage = request,
                Content = new StringContent(known
                    ? """{"success":true,"value":{"id":7,"full_name":"Иван Техник"}}"""
                    : """{"success":false,"error":"Неверный логин или пароль"}""", Encoding.UTF8, "application/json")
            };
        }
    }

    /// <summary>
    /// xUnit builds a new class instance for each test, so Calls starts at zero every time.
    /// </summary>
    private readonly PanelHandler _panel = new();
    private readonly IServiceProvider _services;

    public NavigationTests()
    {
        _services = Host.CreateDefaultBuilder()
            .AddViewModels()
            .ConfigureServices(services =>
            {
                // The factory returns the same _panel instance, so the test can read the calls
                // made through the host's HttpClient.
                services.AddRefitClient<IPanelEvnovikService>()
                    .ConfigureHttpClient(t => t.BaseAddress = new Uri("http://panel.test"))
                    .ConfigurePrimaryHttpMessageHandler(() => _panel);
                // The real home screen's tabs read the Windows registry, which Linux doesn't have.
                services.AddTransient(_ => new HomeViewModel(null, null, null, null, null));
            })
            .Build()
            .Services;
    }

    /// <summary>
    /// Opens the login screen and returns its view model, failing the test if another view is
    /// shown.
    /// </summary>
    private async Task<LoginViewModel> StartAsync()
    {
        await _services.GetRequiredService<ViewModelRouter>().AsyncNavigation("LoginView");
        return Assert.IsType<LoginViewModel>(_services.GetRequiredService<NavigationStore>().CurrentViewModel);
    }

    [Fact]
    public async Task ConfirmationRoute_AnswersTrueOnConfirmAndFalseOnClose()
    {
        var router = _services.GetRequiredService<ViewModelRouter>();
        var modal = _services.GetRequiredService<ModalNavigationStore>();

        // The task is not awaited here because it stays pending until the modal is answered.
        var confirmed = router.AsyncNavigation("ConfirmationView", "Очистить склады?");
        var confirmation = Assert.IsType<ConfirmationViewModel>(modal.CurrentViewModel);
        Assert.Equal("Очистить склады?", confirmation.Title);
        Assert.False(confirmed.IsCompleted);
        // Confirming must both complete the pending task with true and close the modal.
        confirmation.ConfirmCommand.Execute(null);
        Assert.Equal(true, await confirmed);
        Assert.False(modal.IsOpen);

        // The same router reopens the modal for a second question. Closing it is the other answer,
        // false.
        var closed = router.AsyncNavigation("ConfirmationView", "Очистить базу?");
        Assert.True(modal.IsOpen);
        ((ConfirmationViewModel)modal.CurrentViewModel).CloseCommand.Execute(null);
        Assert.Equal(false, await closed);
        Assert.False(modal.IsOpen);
    }

    [Fact]
    public async Task Login_WithPanelUser_StoresAccountAndOpensHome()
    {
        var login = await StartAsync();
        login.UserName = "tech";
        login.Password = "secret";

        await login.Login();

        var account = _services.GetRequiredService<AccountStore>().Account;
        Assert.Equal(7, account.Id);
        Assert.Equal("Иван Техник", account.Name);
        Assert.IsType<HomeViewModel>(_services.GetRequiredService<NavigationStore>().CurrentViewModel);
    }

    /// <summary>
    /// An empty password is refused before any request (0 calls). A wrong password reaches the
    /// panel and gets its 401 message. "offline" makes the handler throw, which the login screen
    /// must report as a connection failure.
    /// </summary>
    [Theory]
    [InlineData("tech", "", "Введите логин и пароль", 0)]
    [InlineData("tech", "wrong", "Неверный логин или пароль", 1)]
    [InlineData("offline", "secret", "Отсутствует связь с внешним сервером", 1)]
    public async Task Login_NotAccepted_ShowsMessageAndStaysOnLogin(string userName, string password, string message, int calls)
    {
        var login = await StartAsync();
        login.UserName = userName;
        login.Password = password;

        await login.Login();

        Assert.Equal(message, login.ErrorMessage);
        // The call count separates local validation from a rejection by the panel.
        Assert.Equal(calls, _panel.Calls);
        Assert.Null(_services.GetRequiredService<AccountStore>().Account);
        // Assert.Same requires the very same instance, proving that no navigation took place, not
        // merely that the current view is another login screen.
        Assert.Same(login, _services.GetRequiredService<NavigationStore>().CurrentViewModel);
    }
}
