using Add.Interfaces.Windows;

namespace Add.FrameWork
{
    /// <summary>
    /// 组件数据与其关联的插件实例
    /// </summary>
    internal struct ComponentData
    {
        /// <summary>
        /// 保存组件的数据
        /// </summary>
        public ComponentData(string name, string file)
        {
            Info = (new ComponentInfo(name, file));
            // A struct constructor must assign every field, so PlugIn starts as null until a
            // plug-in instance is attached.
            PlugIn = null;
        }

        //组件数据
        public Interfaces.Windows.ComponentInfo Info;
        //与组件关联的插件实例
        public IPlugIn PlugIn;
    }

    /// <summary>
    /// 主程序控制台输入的命令格式
    /// </summary>
    internal class ConsoleCommand
    {
        /// <summary>
        /// 初始化主程序控制台输入的命令格式
        /// <para name="CommandArgs">函数的参数是命令冒号后用逗号分割的字符串数组</para>
        /// </summary>
        public ConsoleCommand(string pluginPrefix, string command, string[] commandArgs)
        {
            PluginPrefix = pluginPrefix;
            Command = command;
            // The caller's array is stored by reference, so later changes to its elements show
            // through CommandArgs.
            CommandArgs = commandArgs;
        }

        /// <summary>
        /// 完整命令的冒号前的字符串
        /// </summary>
        public string PluginPrefix { get; }

        /// <summary>
        /// 完整命令的冒号后的字符串
        /// </summary>
        public string Command { get; }

        /// <summary>
        /// 完整命令的冒号后用逗号分割的字符串数组
        /// </summary>
        public string[] CommandArgs { get; }
    }
}
