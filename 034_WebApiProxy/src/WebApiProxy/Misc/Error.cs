/*
 * Serializable error payload whose Message is composite-formatted from the constructor arguments.
 */
using System.Runtime.Serialization;

namespace Add.SIMS.WebApi
{
    [DataContract(
        Namespace = "http://tempuri.org/"
        )]
    public class Error
    {
        [DataMember]
        public string Message;

        /// <summary>
        /// Message always passes through string.Format, even with no args, so a literal brace must
        /// be doubled. For example, "Bad {x}" throws FormatException.
        /// </summary>
        public Error(string message, params object[] args)
        {
            Message = string.Format(message, args);
        }

        public override string ToString()
        {
            return Message;
        }

        public static DataContractSerializer Serializer = new DataContractSerializer(typeof(Error));
    }
}
