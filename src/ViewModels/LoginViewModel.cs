/*
 * Signs the user in through IPanelEvnovikService. Login first checks that both fields are filled.
 * On success it stores the account in AccountStore and routes to HomeView. Every failure ends up
 * as text in ErrorMessage rather than as an escaping exception.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Evnovik.Tool.ApiServices;
using Evnovik.Tool.Router;
using Evnovik.Tool.Stores;

namespace Evnovik.Tool.ViewModels
{
	public class LoginViewModel : BaseViewModel
	{
		private readonly IPanelEvnovikService _panelEvnovikService;
		private readonly AccountStore _accountStore;
		private readonly ViewModelRouter _viewModelRouter;
		private string _userName;
		private string _password;
		private string _errorMessage;

		public string UserName
		{
			get => _userName;
			set => SetProperty(ref _userName, value);
		}

		public string Password
		{
			get => _password;
			set => SetProperty(ref _password, value);
		}

		public string ErrorMessage
		{
			get => _errorMessage;
			set => SetProperty(ref _errorMessage, value);
		}

		public RelayCommand LoginCommand { get; set; }

		public LoginViewModel(IPanelEvnovikService panelEvnovikService, AccountStore accountStore, ViewModelRouter viewModelRouter)
		{
			_panelEvnovikService = panelEvnovikService;
			_accountStore = accountStore;
			_viewModelRouter = viewModelRouter;
			LoginCommand = new RelayCommand(async () => await Login());
		}

		public async Task Login()
		{
			// Cleared first, so the message from an earlier attempt doesn't remain after a retry.
			ErrorMessage = null;
			if (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Password))
			{
				ErrorMessage = "Введите логин и пароль";
				return;
			}

			try
			{
				var response = await _panelEvnovikService.Login(new PanelAuthorizationRequest(UserName, Password));
				if (response.HasRequestError(out var requestError))
				{
					// Transport failures are rethrown so the HttpRequestException catch below can
					// show the no-connection message.
					throw requestError.InnerException ?? requestError;
				}

				// An error status can still carry a ResponseResult body with the server's message,
				// so that body is parsed from the error's content.
				var result = response.HasResponseError(out var responseError)
					? await responseError.GetContentAsAsync<ResponseResult<PanelAuthorizationResponse>>()
					: response.Content;

				if (result?.Success == true && result.Value != null)
				{
					_accountStore.Account = new Account(result.Value.Id, result.Value.FullName);
					_viewModelRouter.NavigateTo("HomeView");
					return;
				}

				// With no body and no error text, the status name is shown, e.g. "Код
				// ошибки:InternalServerError".
				ErrorMessage = result?.Error ?? $"Код ошибки:{response.StatusCode}";
			}
			catch (HttpRequestException)
			{
				ErrorMessage = "Отсутствует связь с внешним сервером";
			}
			catch (Exception ex)
			{
				ErrorMessage = ex.ToString();
			}
		}
	}
}
