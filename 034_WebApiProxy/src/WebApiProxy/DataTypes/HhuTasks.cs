/*
 * Data contracts for pending task lists. HhuTasks wraps an array of HhuTask records, and each
 * record carries an id, meter, type, description, creation and expiry times and a raw byte body.
 */
using System;
using System.Runtime.Serialization;

namespace Add.SIMS.WebApi
{
    [DataContract(
        Namespace = "http://tempuri.org/"
        )]

    [Serializable]
    public class HhuTask
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Meter { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public DateTime CreateTime { get; set; }

        [DataMember]
        public DateTime ExpirationTime { get; set; }

        /// <summary>
        /// Opaque payload; DataContractSerializer writes a byte array as base64 text in the XML.
        /// </summary>
        [DataMember]
        public byte[] Body { get; set; }
    }

    [DataContract(
        Namespace = "http://tempuri.org/"
        )]

    [Serializable]
    public class HhuTasks
    {
        /// <summary>
        /// The array is deserialized exactly as sent, so readers must handle null as well as an
        /// empty array.
        /// </summary>
        [DataMember]
        public HhuTask[] Tasks { get; set; }

        public HhuTasks()
        {
        }

        /// <summary>
        /// Shared serializer, created once, for reading and writing HhuTasks XML.
        /// </summary>
        public static DataContractSerializer Serializer = new DataContractSerializer(typeof(HhuTasks));
    }
}
