/*
 * Data contract for one event record sent in an event-log POST. It carries the plugin name, ldn,
 * action, message and event time, and a shared serializer is built once for its XML.
 */
using System;
using System.Runtime.Serialization;
using Add.Interfaces;

namespace Add.SIMS.WebApi
{
    [DataContract(
        Namespace = "http://tempuri.org/"
        )]

    [Serializable]
    public class HhuEvent
    {
        [DataMember]
        public string PluginName { get; set; }

        [DataMember]
        public string Ldn { get; set; }

        [DataMember]
        public ActionType Action { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public DateTime EventDateTime { get; set; }

        public HhuEvent()
        {
        }
        
        /// <summary>
        /// Created once when the type is first used and shared by all callers that read or write
        /// HhuEvent XML.
        /// </summary>
        public static DataContractSerializer Serializer = new DataContractSerializer(typeof(HhuEvent));
    }
}
