/*
 * Reads install settings from the machine registry, from IIS and from an appsettings.json file.
 * GetCorrectPath picks one of two registry roots by calling IsGreenTelvidor. The server code, org
 * code and SyncType calls all go through it, so each of those registry reads and writes uses the
 * same root.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Windows;
using Microsoft.Win32;
using Microsoft.Web.Administration;
using Evnovik.Tool.Models;

namespace Evnovik.Tool.Helpers
{
	public static class Helper
	{
		public const string DefaultPath = @"SOFTWARE\WOW6432Node\EvnoVik";
		public const string GreenTelvidorPath = @"SOFTWARE\WOW6432Node\TelviDor";

		public static bool IsGreenTelvidor ()
		{		
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GreenTelvidorPath)) 
			{ 
				// A missing key, or a key holding two values or fewer, gives false; three or more
				// values give true.
				return key != null && key.ValueCount > 2;
			}
		}

		public static string GetCorrectPath() => IsGreenTelvidor() ? GreenTelvidorPath : DefaultPath;

		public static bool CheckIISInstalled()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp"))
			{
				if (key != null)
				{
					var version = key.GetValue("VersionString");
					if (version != null)
					{
						Console.WriteLine($"IIS Version: {version}");
						return true;
					}
				}
			}

			return false;
		}

		public static string CheckIISSites(string[] siteNames)
		{
			using (var serverManager = new ServerManager())
			{
				foreach (var siteName in siteNames)
				{
					var site = serverManager.Sites[siteName];
					if (site != null)
					{
						// Uses the first name in array order that exists and returns the root
						// folder of the site's root application. Environment variables are
						// expanded, so %SystemDrive%\inetpub\wwwroot becomes C:\inetpub\wwwroot
						// when the system drive is C:.
						return Environment.ExpandEnvironmentVariables(site.Applications["/"].VirtualDirectories["/"].PhysicalPath);
					}
				}
			}

			return null;
		}

		public static string GetConnectionString(string filePath)
		{
			// filePath names a folder. File.ReadAllText throws if the file is missing, and
			// GetProperty throws if ConnectionStrings or con is absent.
			filePath = Path.Combine(filePath, "appsettings.json" );

			string jsonString = File.ReadAllText(filePath);

			using var document = JsonDocument.Parse(jsonString);
			var value = document.RootElement
					.GetProperty("ConnectionStrings")
					.GetProperty("con")
					.GetString();

			return value;
		}

		public static string GetServerCode()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GetCorrectPath()))
			{
				if (key != null)
				{
					var value = key.GetValue("Server_KEY");
					return value != null ? value.ToString() : null;
				}
			}

			return null;
		}

		public static string GetOrgCode()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GetCorrectPath()))
			{
				if (key != null)
				{
					var value = key.GetValue("OrgCode");
					return value != null ? value.ToString() : null;
				}
			}

			return null;
		}

		public static void SetOrganizationType(int organizationType)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GetCorrectPath(),true))
			{
				if (key != null)
				{
					key.SetValue("SyncType", organizationType.ToString(),RegistryValueKind.String);
				}
			}
		}
	}
}
