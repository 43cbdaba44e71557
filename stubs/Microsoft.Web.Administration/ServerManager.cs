/*
 * Stand-in for IIS's administration library (Microsoft.Web.Administration), which no package
 * registry serves. It holds only what the tool calls: the sites that IIS's own configuration file,
 * %windir%\System32\inetsrv\config\applicationHost.config, declares, with their bindings, root
 * folder and start state. It reads that file and never changes IIS.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
	/// <summary>
	/// The real ObjectState also has Starting, Stopping and Unknown; this stub has only these two.
	/// </summary>
	public enum ObjectState
	{
		Started,
		Stopped
	}

	public sealed class ServerManager : IDisposable
	{
		public ServerManager()
		{
			var configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System),
				"inetsrv", "config", "applicationHost.config");
			var sites = XDocument.Load(configPath).Descendants("sites").Elements("site");

			Sites = new ElementCollection<Site>(sites.Select(s => new Site(s)), s => s.Name);
		}

		public ElementCollection<Site> Sites { get; }

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// A read-only list of configuration elements; the indexer gives null for a key it doesn't hold.
	/// </summary>
	public sealed class ElementCollection<T> : IEnumerable<T> where T : class
	{
		private readonly List<T> _items;
		private readonly Func<T, string> _key;

		internal ElementCollection(IEnumerable<T> items, Func<T, string> key)
		{
			_items = items.ToList();
			_key = key;
		}

		public T this[string key] => _items.FirstOrDefault(i => string.Equals(_key(i), key, StringComparison.OrdinalIgnoreCase));

		public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public sealed class Site
	{
		internal Site(XElement element)
		{
			Name = (string)element.Attribute("name");
			// This stub takes the state from the config's serverAutoStart attribute. In
			// Microsoft.Web.Administration, Site.State asks IIS for the site's actual running
			// state, so a site stopped by hand reads as Started here.
			State = (string)element.Attribute("serverAutoStart") == "false" ? ObjectState.Stopped : ObjectState.Started;
			Bindings = element.Elements("bindings").Elements("binding").Select(b => new Binding(b)).ToList();
			Applications = new ElementCollection<Application>(
				element.Elements("application").Select(a => new Application(a)), a => a.Path);
		}

		public string Name { get; }

		public ObjectState State { get; }

		public List<Binding> Bindings { get; }

		public ElementCollection<Application> Applications { get; }
	}

	public sealed class Binding
	{
		internal Binding(XElement element)
		{
			Protocol = (string)element.Attribute("protocol");

			// bindingInformation is "address:port:host"; the address may be "*" or a bracketed IPv6 one.
			var information = (string)element.Attribute("bindingInformation") ?? string.Empty;
			var hostStart = information.LastIndexOf(':');
			var portStart = hostStart > 0 ? information.LastIndexOf(':', hostStart - 1) : -1;
			if (portStart < 0 || !int.TryParse(information.Substring(portStart + 1, hostStart - portStart - 1), out var port))
			{
				return;
			}

			var address = information.Substring(0, portStart).Trim('[', ']');
			if (address == "*" || address.Length == 0)
			{
				EndPoint = new IPEndPoint(IPAddress.Any, port);
			}
			else if (IPAddress.TryParse(address, out var ip))
			{
				EndPoint = new IPEndPoint(ip, port);
			}
		}

		public string Protocol { get; }

		public IPEndPoint EndPoint { get; }
	}

	public sealed class Application
	{
		internal Application(XElement element)
		{
			Path = (string)element.Attribute("path");
			VirtualDirectories = new ElementCollection<VirtualDirectory>(
				element.Elements("virtualDirectory").Select(v => new VirtualDirectory(v)), v => v.Path);
		}

		public string Path { get; }

		public ElementCollection<VirtualDirectory> VirtualDirectories { get; }
	}

	public sealed class VirtualDirectory
	{
		internal VirtualDirectory(XElement element)
		{
			Path = (string)element.Attribute("path");
			PhysicalPath = Environment.ExpandEnvironmentVariables((string)element.Attribute("physicalPath") ?? string.Empty);
		}

		public string Path { get; }

		public string PhysicalPath { get; }
	}
}
