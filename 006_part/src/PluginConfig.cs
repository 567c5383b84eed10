/*
 * Holds settings for the console transport plug-in, here whether ClientId access on unsupported
 * transports throws.
 */
using System;
using System.ComponentModel;

namespace SoldeMex.ConsoleTransport
{
    [Serializable]
    public class PluginConfig
    {
        [Category("Common")]
        [Description("Throw an exception if selected transport not support set or get ClientId")]
        public bool ExceptionIfMulticlientNotSupported { get; set; }
    }
}
