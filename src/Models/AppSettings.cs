/*
 * Mirrors the appsettings.json shape and maps the JSON key con onto DefaultConnection.
 */
using System.Text.Json.Serialization;

namespace Evnovik.Tool.Models
{
	public class AppSettings
	{		
		public ConnectionStrings ConnectionStrings { get; set; }
	}

	public class ConnectionStrings
	{ 
		[JsonPropertyName("con")]
		public string DefaultConnection{ get; set; }
	}
}
