/*
 * Carries a success flag and an error text; the generic form adds a Value.
 */
namespace Evnovik.Tool.ApiServices
{
	public class ResponseResult
	{
		public ResponseResult(bool success, string error)
		{
			Success = success;
			Error = error;
		}

		public bool Success { get; set; }
		public string Error { get; set; }
	}

	public class ResponseResult<T> : ResponseResult
	{
		public ResponseResult(bool success, string error) : base(success, error) { }

		/// <summary>
		/// The constructor does not set this, so it stays default(T) until assigned.
		/// </summary>
		public T Value { get; set; }
	}
}
