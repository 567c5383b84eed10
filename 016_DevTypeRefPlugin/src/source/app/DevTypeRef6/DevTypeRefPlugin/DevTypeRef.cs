/*
 * Hosts the device type reference as a server plugin whose lifecycle the framework drives through
 * Init, StartupComplete and BeginShutdown. Init creates the logger and resolves the two configured
 * paths against the application base directory. It then checks or creates those directories, loads
 * the types through the inherited LoadTypes, and registers this object as IDevTypeRef with a
 * session manager if one is among the components. A failure in the logger, directory or load step
 * returns Terminate. StartupComplete logs the assembly version and a build time read from the
 * assembly file's own header.
 */
using System;
using System.IO;
using System.Linq;

using Add.PlugIn;
using Add.Interfaces;
using Add.Interfaces.Windows;
using Add.LoggerWrapper;
using Add.DevTypeRef.Logic;

namespace Add.DevTypeRef
{
    /// <summary>
    /// Сервер справочника типов устройств.
    /// </summary>
    [PlugIn("Device Type Reference", "Server plugins")]
    public class DevTypeRef : DevTypeRefLogic, IPlugIn
    {
        /// <summary>
        /// Init reads DevTypePath and UserDevTypePath from this object, so it has to be filled
        /// before Init runs.
        /// </summary>
        [Config]
        public DevTypeRefConfig Config;

        /// <summary>
        /// Reads the linker timestamp from the PE header of the file this assembly was loaded from.
        /// </summary>
        private DateTime GetBuildTime()
        {
            DateTime dt;
            using (var fs = new FileStream(System.Reflection.Assembly.GetAssembly(this.GetType()).Location, FileMode.Open, FileAccess.Read))
            {
                var b = new byte[4];
                // Offset 0x3C of a PE file holds the offset of the PE signature, stored
                // little-endian, so the four bytes are combined low byte first.
                fs.Position = 0x3C;
                fs.Read(b, 0, 4);
                int ptr = b[0] + (b[1] << 8) + (b[2] << 16) + (b[3] << 24);
                // The COFF TimeDateStamp lies 8 bytes past the signature: 4 bytes of signature, 2
                // of machine type and 2 of section count.
                fs.Position = ptr + 8;
                fs.Read(b, 0, 4);
                int secs = b[0] + (b[1] << 8) + (b[2] << 16) + (b[3] << 24);
                // The stamp counts seconds since the Unix epoch, and ToLocalTime treats this
                // unspecified-kind value as UTC; for example, secs = 86400 gives 1970-01-02 00:00
                // UTC before conversion.
                dt = new DateTime(1970, 1, 1);
                dt = dt.AddSeconds(secs);
                dt = dt.ToLocalTime();
            }

            return dt;
        }

        /// <summary> Обработка событий об изменении конфигурации и об активации плагина </summary>
        public PluginResult ConfigComplete()
        {
            return PluginResult.Success;
        }

        public PluginResult Init(IFrameWork frameWork, IPlugIn[] components)
        {
            try
            {
                // The logger is created first because the later error paths write to it; if
                // creating it throws, the message goes only to the framework console.
                this.Logger = new Logger(frameWork.GetLog(this.GetType().Name));
                this.UniqueID = "DevTypeRefPlugin";
            }
            catch (Exception ex)
            {
                frameWork.TextOut(this.UniqueID, string.Format("Create Log Exception :{0}. Terminate", ex.Message)); 
                return PluginResult.Terminate;
            }

            string xmlPath = Config.DevTypePath;
            string userXmlPath = Config.UserDevTypePath;
            // A relative path is taken from the application base directory, not from the current
            // working directory.
            if (!Path.IsPathRooted(xmlPath)) 
            {
                xmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, xmlPath);
            }
            if (!Path.IsPathRooted(userXmlPath))
            {
                userXmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, userXmlPath);
            }

            // This check runs before LoadTypes; a missing main type directory ends startup here.
            if (!CreateNecessaryDirectories(xmlPath, userXmlPath, frameWork))
            {
                return PluginResult.Terminate;
            }

            if (!LoadTypes(xmlPath, userXmlPath))
            {
                Logger.WriteError("At load DevTypes");
                frameWork.TextOut(this.UniqueID, "Load DevTypes error. Terminate");
                return PluginResult.Terminate;
            }

            GC.Collect();

            // Only the first ISessionManager among the components is used; without one, the plugin
            // still returns Success but is not registered.
            ISessionManager sm = components.OfType<ISessionManager>().FirstOrDefault();
            if (sm != null)
            {
                sm.Register<IDevTypeRef>(this);
            }
            else
            {
                Logger.WriteInfo("Interface <ISessionManager> not found.");
            }

            return PluginResult.Success;
        }

        public PluginResult StartupComplete()
        {
            var v = this.GetType().Assembly.GetName().Version;
            Logger.WriteInfo("Device Reference V6.1 (build {0} - {1}) Started", v, GetBuildTime().ToString());
            return PluginResult.Success;
        }

        public void BeginShutdown()
        {
            // The null check covers a shutdown reached without a logger, such as when creating it
            // in Init threw.
            if (Logger != null)
            {
                Logger.WriteInfo("Device Reference Stopped");
            }
        }

        public DevTypeRef() : base(null, null) { }

        /// <summary>
        /// Returns false only when the main type directory is missing; a missing user directory is
        /// logged as info, created, and still yields true.
        /// </summary>
        private bool CreateNecessaryDirectories(string xmlPath, string userXmlPath, IFrameWork frameWork)
        {
            if (!Directory.Exists(xmlPath))
            {
                Logger.WriteError("Directory <{0}> not exists. Terminate", xmlPath);
                frameWork.TextOut(this.UniqueID, string.Format("Directory <{0}> not exists. Terminate", xmlPath));
                return false;
            }

            if (!Directory.Exists(userXmlPath))
            {
                Logger.WriteInfo("Directory <{0}> not exists.", userXmlPath);
                frameWork.TextOut(this.UniqueID, string.Format("Directory <{0}> not exists", userXmlPath));
                Directory.CreateDirectory(userXmlPath); 
            }

            return true;
        }
    }
}
