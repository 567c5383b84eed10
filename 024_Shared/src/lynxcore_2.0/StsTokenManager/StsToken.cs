using System;

namespace Add.StsTokenManager
{
    ///<summary>
    ///Utility storage structure used when we want to store tokens in state archive 
    ///</summary>
    [Serializable] 
    public struct DevToken
    {
        public int DevId;
        public string Token;
        /// <summary>
        /// DevToken(5, "abc") gives "5 - abc". A default value gives "0 - ".
        /// </summary>
        public override string ToString()
        {
            return $"{DevId} - {Token}";
        }

        public DevToken(int devId, string token)
        {
            DevId = devId;
            Token = token;
        }
    }
}
