/*
 * Tests the device type reference plugin in two ways. HostRunner runs the whole host on a copied
 * product folder. PluginDomain starts only that plugin inside its own AppDomain based in the copy
 * and hands back its IDevTypeRef. Its Loader reads the shipped FrameWorkCon.exe.cfg, creates the
 * plugin, fills its config field from CfgData, then calls ConfigComplete, Init and
 * StartupComplete, giving Init a proxy framework that does nothing. Tests that add files under
 * UserDevTypes write them before creating PluginDomain, which starts the plugin.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml.Serialization;
using Add.DevTypeRef;
using Add.Interfaces;
using Add.Interfaces.Windows;
using Add.PlugIn;
using Xunit;

namespace Add.Tests
{
	/// <summary>
	/// The device type reference plugin (016 DevTypeRef.dll, 017 logic) with the shipped DevTypes/.
	/// </summary>
	public class DevTypeRefTests
	{
		// The passport (class 1, 0.0.129.0.0.0, attribute 2) of the shipped type: type 1010, software 3, hardware 1, sub type 2.
		static readonly byte[] Passport = new byte[30];
		/// <summary>
		/// Logical name the shipped type accepts under class 1; the tests show it refused under
		/// class 3 and with its fifth byte set to 5.
		/// </summary>
		static readonly byte[] PlmInfoLn = { 0, 0, 130, 0, 2, 255 };

		/// <summary>
		/// Only five bytes are set; the other 25 keep the zero a new array starts with.
		/// </summary>
		static DevTypeRefTests()
		{
			Passport[3] = 0xF2;
			Passport[4] = 0x03;
			Passport[5] = 3;
			Passport[21] = 1;
			Passport[28] = 2;
		}

		/// <summary>
		/// Both runs use the same copy: the first finds the shipped type file, then DevTypes is
		/// deleted, so the second run stops with exit code 1 and names the missing folder's full
		/// path.
		/// </summary>
		[Fact]
		public void HostLoadsThePluginWhichNeedsItsDevTypesFolder()
		{
			using (var h = new HostRunner())
			{
				var r = h.Run("-h");
				Assert.Equal(0, r.ExitCode);
				var log = h.Log();
				Assert.Contains("Device Reference V6.1", log);
				Assert.Contains("Found 1 File(s)", log);
				Assert.Contains("Load types complete", log);

				Directory.Delete(h.Path2("DevTypes"), true);
				r = h.Run("-h");
				Assert.Equal(1, r.ExitCode);
				Assert.Contains("Directory <" + h.Path2("DevTypes") + "> not exists. Terminate", r.Output);
			}
		}

		/// <summary>
		/// CheckCosemObject needs both the class id and the logical name to match; type 1011 is
		/// refused by all three calls, by FillDevType through an exception.
		/// </summary>
		[Fact]
		public void AnswersFromTheShippedFileForTheMeterOfThePassport()
		{
			using (var h = new HostRunner())
			using (var p = new PluginDomain(h.Dir))
			{
				var dt = DevType.MakeV7DevTypeFromPassport("ADD", Passport);
				Assert.True(p.DevTypeRef.CheckDevType(dt));
				var filled = p.DevTypeRef.FillDevType(dt);
				Assert.Equal(new DevType("ADD", 1010, 3, 2, 0, "ADD 1010", 0), filled);
				Assert.True(p.DevTypeRef.CheckCosemObject(filled, 1, PlmInfoLn));
				Assert.True(p.DevTypeRef.CheckCosemObject(filled, 18, new byte[] { 0, 0, 44, 0, 0, 255 }));
				Assert.True(p.DevTypeRef.CheckCosemObject(filled, 22, new byte[] { 0, 0, 15, 0, 2, 255 }));
				Assert.False(p.DevTypeRef.CheckCosemObject(filled, 3, PlmInfoLn));
				Assert.False(p.DevTypeRef.CheckCosemObject(filled, 1, new byte[] { 0, 0, 130, 0, 5, 255 }));

				var other = new DevType("ADD", 1011, 3, 2, 0, null, 0);
				Assert.False(p.DevTypeRef.CheckDevType(other));
				Assert.Throws<DevTypeRefException>(() => p.DevTypeRef.FillDevType(other));
				Assert.False(p.DevTypeRef.CheckCosemObject(other, 1, PlmInfoLn));
			}
		}

		/// <summary>
		/// The added file gives producer XYZ the values 1 and 2. For ADD a third value of 200,
		/// above the shipped one, is accepted and kept by FillDevType, while 0, another fourth
		/// value or producer ADX are refused; for XYZ only the exact 1 passes, 3 does not.
		/// </summary>
		[Fact]
		public void SoftwareVersionIsLookedUpDownwardsOnlyForAddProducers()
		{
			using (var h = new HostRunner())
			{
				Directory.CreateDirectory(h.Path2("UserDevTypes"));
				File.WriteAllText(h.Path2("UserDevTypes", "xyz.xml"), "<DevInfo><DevTypes><DevType Producer=\"XYZ\" TypeId=\"1010\" " +
					"SubType1=\"1\" SubType2=\"2\" ResourceId=\"0\" TypeName=\"XYZ\" Interface=\"0\" /></DevTypes></DevInfo>");
				using (var p = new PluginDomain(h.Dir))
				{
					var r = p.DevTypeRef;
					Assert.True(r.CheckDevType("ADD", 1010, 200, 2));
					Assert.Equal(200, r.FillDevType("ADD", 1010, 200, 2).SubType1);
					Assert.False(r.CheckDevType("ADD", 1010, 0, 2));
					Assert.False(r.CheckDevType("ADD", 1010, 3, 1));
					Assert.False(r.CheckDevType("ADX", 1010, 3, 2));
					Assert.True(r.CheckDevType("XYZ", 1010, 1, 2));
					Assert.False(r.CheckDevType("XYZ", 1010, 3, 2));
				}
			}
		}

		/// <summary>
		/// bad.xml has a readable header but a class_id that is not a number, badheader.xml a
		/// TypeId that is not one. The plugin still starts, XYZ type 1 is still found, only
		/// FillDevType fails naming bad.xml, and the shipped type keeps working.
		/// </summary>
		[Fact]
		public void MalformedFileFailsWhenItsTypeIsUsedAndSparesTheOthers()
		{
			using (var h = new HostRunner())
			{
				Directory.CreateDirectory(h.Path2("UserDevTypes"));
				File.WriteAllText(h.Path2("UserDevTypes", "bad.xml"), "<DevInfo><DevTypes><DevType Producer=\"XYZ\" TypeId=\"1\" " +
					"SubType1=\"1\" SubType2=\"1\" ResourceId=\"0\" TypeName=\"XYZ\" Interface=\"0\" /></DevTypes>" +
					"<DataInfo><Cosem_DataInfo class_id=\"one\" /></DataInfo></DevInfo>");
				File.WriteAllText(h.Path2("UserDevTypes", "badheader.xml"), "<DevInfo><DevTypes><DevType Producer=\"XYZ\" TypeId=\"two\" /></DevTypes></DevInfo>");
				using (var p = new PluginDomain(h.Dir))
				{
					Assert.True(p.DevTypeRef.CheckDevType("XYZ", 1, 1, 1));
					var ex = Assert.Throws<DevTypeRefException>(() => p.DevTypeRef.FillDevType("XYZ", 1, 1, 1));
					Assert.Contains("Load file <" + h.Path2("UserDevTypes", "bad.xml") + "> error", ex.Message);
					Assert.True(p.DevTypeRef.CheckCosemObject(DevType.MakeV7DevTypeFromPassport("ADD", Passport), 1, PlmInfoLn));
				}
			}
		}
	}

	/// <summary>
	/// The DevTypeRef plugin of a copy of out/, loaded in an AppDomain based there as FrameWorkCon.exe loads
	/// it: from the shipped config, its [Config] member from CfgData, then ConfigComplete, Init, StartupComplete.
	/// </summary>
	public sealed class PluginDomain : IDisposable
	{
		readonly AppDomain _domain;

		public PluginDomain(string dir)
		{
			// With ApplicationBase set to the copy, BaseDirectory in the new domain points there,
			// which Loader.Start relies on to find the config and the plugin.
			_domain = AppDomain.CreateDomain("plugins", null, new AppDomainSetup { ApplicationBase = dir });
			// The test assembly is loaded into the new domain by its path; Loader derives from
			// MarshalByRefObject, so a proxy comes back and Start runs in that domain.
			var loader = (Loader)_domain.CreateInstanceFromAndUnwrap(typeof(Loader).Assembly.Location, typeof(Loader).FullName);
			DevTypeRef = loader.Start();
		}

		public IDevTypeRef DevTypeRef { get; }

		public void Dispose() => AppDomain.Unload(_domain);

		public class Loader : MarshalByRefObject
		{
			public IDevTypeRef Start()
			{
				var dir = AppDomain.CurrentDomain.BaseDirectory;
				PluginInfo pi;
				using (var f = File.OpenRead(Path.Combine(dir, "FrameWorkCon.exe.cfg")))
					pi = ((PluginInfo[])new XmlSerializer(typeof(PluginInfo[])).Deserialize(f)).Single(i => i.DllPath == "DevTypeRef.dll");
				var plugin = (IPlugIn)Assembly.LoadFrom(Path.Combine(dir, pi.DllPath)).CreateInstance(pi.PluginTypeName);
				var config = plugin.GetType().GetField(pi.CfgMemberName);
				config.SetValue(plugin, new XmlSerializer(config.FieldType).Deserialize(new MemoryStream(pi.CfgData)));
				var frameWork = (IFrameWork)new Stub(typeof(IFrameWork)).GetTransparentProxy();
				// The || chain stops at the first step not reporting Success, so later steps are
				// skipped and the exception is thrown.
				if (plugin.ConfigComplete() != PluginResult.Success || plugin.Init(frameWork, new[] { plugin }) != PluginResult.Success
					|| plugin.StartupComplete() != PluginResult.Success)
					throw new InvalidOperationException("DevTypeRef did not start");
				return (IDevTypeRef)plugin;
			}
		}

		// IFrameWork and ILog that do nothing.
		class Stub : RealProxy
		{
			public Stub(Type type) : base(type) { }

			/// <summary>
			/// Every call returns at once: a method returning ILog gets another Stub, so calls on
			/// that log land here too; other value types get their default through
			/// Activator.CreateInstance, such as 0 or false; void and reference types get null.
			/// </summary>
			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				var type = ((MethodInfo)call.MethodBase).ReturnType;
				var value = type == typeof(ILog) ? new Stub(type).GetTransparentProxy()
					: type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
				return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
			}
		}
	}
}
