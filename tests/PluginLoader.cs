using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml.Serialization;
using Add.Interfaces.Windows;
using Add.PlugIn;

namespace Add.Tests
{
	/// <summary>
	/// Loads the plugins of a shipped config from out/ into the test, as the host does (assembly, instance,
	/// [Config] member from CfgData, ConfigComplete, Init, StartupComplete), so that a test can call their
	/// members. The framework they see answers every setting with its default and keeps their log lines.
	/// </summary>
	public sealed class PluginLoader
	{
		public readonly List<IPlugIn> Plugins = new List<IPlugIn>();
		private readonly List<string> _log = new List<string>();

		/// <param name="configure">changes a plugin's [Config] object before ConfigComplete</param>
		/// <param name="dllPath">loads only the plugin of that DllPath</param>
		public PluginLoader(string config = "FrameWorkCon.exe.cfg", Action<object> configure = null, string dllPath = null)
		{
			PluginInfo[] infos;
			using (var s = File.OpenRead(Path.Combine(HostRunner.ProductDir, config)))
				infos = (PluginInfo[])new XmlSerializer(typeof(PluginInfo[])).Deserialize(s);
			foreach (var info in infos.Where(i => dllPath == null || i.DllPath == dllPath))
			{
				// DllPath is taken relative to out/, as the shipped config lists it.
				var plugin = (IPlugIn)Assembly.LoadFrom(Path.Combine(HostRunner.ProductDir, info.DllPath)).CreateInstance(info.PluginTypeName);
				var member = plugin.GetType().GetField(info.CfgMemberName);
				// CfgData is the [Config] object as XML. It is read as the field's type and set
				// before any plugin step runs.
				var cfg = new XmlSerializer(member.FieldType).Deserialize(new MemoryStream(info.CfgData));
				configure?.Invoke(cfg);
				member.SetValue(plugin, cfg);
				Plugins.Add(plugin);
			}
			var frameWork = (IFrameWork)new Proxy(typeof(IFrameWork), this).GetTransparentProxy();
			// Each step runs for all plugins before the next step starts. Init gets the full list
			// so that a plugin can find the others by interface.
			foreach (var p in Plugins)
				p.ConfigComplete();
			foreach (var p in Plugins)
				p.Init(frameWork, Plugins.ToArray());
			foreach (var p in Plugins)
				p.StartupComplete();
		}

		public T Get<T>() => Plugins.OfType<T>().First();

		/// <summary>
		/// The log lines written so far, one a line.
		/// </summary>
		public string Log
		{
			get { lock (_log) return string.Join("\n", _log); }
		}

		private sealed class Proxy : RealProxy
		{
			private readonly PluginLoader _loader;

			public Proxy(Type type, PluginLoader loader) : base(type)
			{
				_loader = loader;
			}

			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				var m = (MethodInfo)call.MethodBase;
				object result = null;
				if (m.Name == "GetLog")
					result = new Proxy(typeof(ILog), _loader).GetTransparentProxy();
				else if (m.Name.StartsWith("Write") && call.ArgCount >= 3)
				{
					var format = call.Args.OfType<string>().First();
					// The format is the first string argument and its values are the last
					// argument. An exception at index 2 adds its message.
					var args = (object[])call.Args.Last();
					lock (_loader._log)
						_loader._log.Add(m.Name + " " + string.Format(format, args) + (call.Args[2] as Exception)?.Message);
				}
				else if (m.Name.StartsWith("Get") && call.ArgCount >= 4)
					result = call.Args[3];   // the default value
				else if (m.ReturnType.IsValueType && m.ReturnType != typeof(void))
					result = Activator.CreateInstance(m.ReturnType);
				return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
			}
		}
	}
}
