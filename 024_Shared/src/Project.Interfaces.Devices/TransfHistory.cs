/*
 * Records which transformer was installed and when. ToString shows the transformer's display name,
 * or the type name when no transformer is set.
 */
using System;

namespace Add.Interfaces
{
    [Serializable]
    public class TransfHistory
    {
        public Transformator transformator;
        public int ID;
        public DateTime dateInstalled;
        public override string ToString()
        {
            if( transformator != null)
                return transformator.DisplayName;
            return base.ToString();
        }
    }
}
