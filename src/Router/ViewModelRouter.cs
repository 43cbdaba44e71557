/*
 * Maps route keys to navigation services and forwards each call with its parameters. An unknown
 * key is ignored: NavigateTo returns silently and AsyncNavigation returns null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Evnovik.Tool.Services;

namespace Evnovik.Tool.Router 
{
	public class ViewModelRouter
	{
		private readonly IDictionary<string, INavigationService> _routes;

		public ViewModelRouter(IDictionary<string, INavigationService> routes)
		{
			_routes = routes;
		}

		public void NavigateTo(string url, params object[] parameters)
		{
			if (_routes.ContainsKey(url))
			{
				_routes[url].Navigate(parameters);
			}
		}

		public async Task<object> AsyncNavigation(string url, params object[] parameters)
		{
			if (_routes.ContainsKey(url))
			{
				return await _routes[url].AsyncNavigation(parameters);
			}

			// A null result cannot tell an unknown key apart from a service that itself returned
			// null.
			return null;
		}
	}
}
