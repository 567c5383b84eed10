/*
 * Data contract for the outcome of one task, which is matched to its task by TaskId. It can carry
 * an error text and raw response bytes, and a static serializer is shared for its XML.
 */
using System;
using System.Runtime.Serialization;

namespace Add.SIMS.WebApi
{
    [DataContract(
        Namespace = "http://tempuri.org/"
        )]

    [Serializable]
    public class HhuTaskResult
    {
        [DataMember]
        public long TaskId { get; set; }

        [DataMember]
        public bool Result { get; set; }

        [DataMember]
        public string ErrorDetails { get; set; }

        [DataMember]
        public byte[] Response { get; set; }

        public HhuTaskResult()
        {
        }

        public static DataContractSerializer Serializer = new DataContractSerializer(typeof(HhuTaskResult));
    }
}
