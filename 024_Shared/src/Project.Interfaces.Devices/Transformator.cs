/*
 * Describes a transformer by type, input and output ratios, display name and input date; ToString
 * returns the display name.
 */
using System;

namespace Add.Interfaces
{
    [Serializable]
    public class Transformator
    {
        public int ID;
        public int Type;
        public int RatioIn;
        public int RatioOut;
        
        public string DisplayName;
        public DateTime DateInput;
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
