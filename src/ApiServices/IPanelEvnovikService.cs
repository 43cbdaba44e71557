/*
 * Refit client that posts the sign-in request to the panel's login route.
 */
using System.Threading.Tasks;
using Refit;

namespace Evnovik.Tool.ApiServices
{
	public interface IPanelEvnovikService
	{
		[Post("/api/auth/login")]
		Task<ApiResponse<ResponseResult<PanelAuthorizationResponse>>> Login([Body] PanelAuthorizationRequest request);
	}
}
