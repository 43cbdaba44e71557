/*
 * Refit client for the web service's three clearing routes: orders, warehouse or everything. Each
 * posts a DTO and gets back a ResponseResult with no value.
 */
using System.Threading.Tasks;
using Refit;

namespace Evnovik.Tool.ApiServices
{
	public interface IWebEvnovikService
	{
		[Post("/api/tool/truncate-orders")]
		Task<ApiResponse<ResponseResult>> TruncateOrders([Body] TruncateOrderDto dto);

		[Post("/api/tool/truncate-warehouse")]
		Task<ApiResponse<ResponseResult>> TruncateWarehouse([Body] TruncateWarehouseDto dto);

		[Post("/api/tool/truncate-all")]
		Task<ApiResponse<ResponseResult>> TruncateAll([Body] TruncateAllDto dto);
	}
}
