/*
 * Holds string and object name-value pairs that, as an ILogicalThreadAffinative, travel with the
 * logical call context across remoting calls; each kind of value lives in its own dictionary,
 * created on first Add if no constructor supplied it.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Runtime.Remoting.Messaging;

namespace Add.Interfaces.Windows
{
    [Serializable]
    public class LogicalCallContextData : ILogicalThreadAffinative
    {
        private Dictionary<string, string> _mapStringToString;
        private Dictionary<string, object> _mapStringToObject;

        // parameterless constructor is needed for serialization
        public LogicalCallContextData()
        {
        }

        // Constructor
        public LogicalCallContextData(Dictionary<string, string> mapStringToString)
        {
            // Keeps the caller's dictionary itself, so later Add calls change that same instance.
            _mapStringToString = mapStringToString;
        }

        // Constructor
        public LogicalCallContextData(Dictionary<string, object> mapStringToObject)
        {
            _mapStringToObject = mapStringToObject;
        }

        /// <summary>
        /// An existing name is removed first, so adding it again replaces its value instead of
        /// throwing.
        /// </summary>
        public void Add(string propertyName, string propertyValue)
        {
            if (this._mapStringToString == null)
            {
                this._mapStringToString = new Dictionary<string, string>();
            }
            else if (this._mapStringToString.ContainsKey(propertyName))
            {
                this._mapStringToString.Remove(propertyName);
            }

            this._mapStringToString.Add(propertyName, propertyValue);
        }

        /// <summary>
        /// Throws if the name was never added, or if no string pair exists yet and the dictionary
        /// is still null.
        /// </summary>
        public string StringValue(string propertyName)
        {
            return this._mapStringToString[propertyName];
        }

        /// <summary>
        /// A string value binds to the string overload, so it lands in the other dictionary unless
        /// cast to object.
        /// </summary>
        public void Add(string propertyName, Object propertyValue)
        {
            if (this._mapStringToObject == null)
            {
                this._mapStringToObject = new Dictionary<string, object>();
            }
            else if (this._mapStringToObject.ContainsKey(propertyName))
            {
                this._mapStringToObject.Remove(propertyName);
            }

            this._mapStringToObject.Add(propertyName, propertyValue);
        }

        public Object ObjectValue(string propertyName)
        {
            return this._mapStringToObject[propertyName];
        }
    }
}
