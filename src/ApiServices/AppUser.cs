/*
 * DTOs for the panel login call. The request sends credentials under lowercase JSON names, and the
 * response returns a full name and a numeric id.
 */
using System.Text.Json.Serialization;

namespace Evnovik.Tool.ApiServices
{
	//Panel
	public class PanelAuthorizationRequest
	{
		public PanelAuthorizationRequest(string userName, string password)
		{
			UserName = userName;
			Password = password;
		}

		[JsonPropertyName("username")]
		public string UserName { get; set; }

		[JsonPropertyName("password")]
		public string Password { get; set; }
	}

	public class PanelAuthorizationResponse
	{
		public PanelAuthorizationResponse(string fullName, int id)
		{
			FullName = fullName;
			Id = id;
		}

		[JsonPropertyName("full_name")]
		public string FullName { get; set; }

		/// <summary>
		/// Id has no JsonPropertyName, so the serializer's own naming applies to it.
		/// </summary>
		public int Id { get; set; }
	}
}
