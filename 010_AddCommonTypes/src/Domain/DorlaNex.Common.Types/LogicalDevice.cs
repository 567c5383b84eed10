/*
 * Pairs a SystemTitle with a logical device name and a wrapper port, with value equality over all
 * three. The fields are readonly, so only constructors set them. The parameterless constructor
 * leaves the title and name null and the port 0. The copy constructor shares the source's
 * SystemTitle instance.
 */
using System;

namespace DorlaNex.Common.Types
{
    public class LogicalDevice : IEquatable<LogicalDevice>
    {
        public const ushort DefaultWrapperPort = 0x0001;

        private readonly SystemTitle _systemTitle;
        private readonly ushort _wrapperPort;

        private readonly string _logicalDeviceName;

        public SystemTitle SystemTitle
        {
            get { return _systemTitle; }
        }

        public ushort WrapperPort
        {
            get { return _wrapperPort; }
        }

        public string LogicalDeviceName
        {
            get { return _logicalDeviceName; }
        }

        public LogicalDevice()
        {
        }

        public LogicalDevice(SystemTitle systemTitle, string logicalDeviceName, ushort wrapperPort)
        {
            _systemTitle = systemTitle;
            _wrapperPort = wrapperPort;
            _logicalDeviceName = logicalDeviceName;
        }

        public LogicalDevice(LogicalDevice logicalDevice)
        {
            _systemTitle = logicalDevice._systemTitle;
            _wrapperPort = logicalDevice._wrapperPort;
            _logicalDeviceName = logicalDevice._logicalDeviceName;
        }

        #region equality

        /// <summary>
        /// Both sides must carry a system title, or the result is false. Then the port, the title
        /// by value through SystemTitle's ==, and the name by ordinal string comparison must all
        /// match.
        /// </summary>
        public bool Equals(LogicalDevice other)
        {
            if (_systemTitle == null || other == null || other._systemTitle == null)
                return false;

            if (_wrapperPort != other._wrapperPort || _systemTitle != other._systemTitle ||
                _logicalDeviceName != other._logicalDeviceName)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// XORs the port hash with the title and name hashes, skipping null parts, so objects equal
        /// under Equals hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = _wrapperPort.GetHashCode();

            if (_systemTitle != null)
            {
                hash ^= _systemTitle.GetHashCode();
            }

            if (_logicalDeviceName != null)
            {
                hash ^= _logicalDeviceName.GetHashCode();
            }

            return hash;
        }

        #endregion

        /// <summary>
        /// Leaves out the name, so Constants.BroadcastLogicalDevice prints as ADXFFFFFFFFFF:65.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}:{1}", _systemTitle, _wrapperPort);
        }
    }
}
