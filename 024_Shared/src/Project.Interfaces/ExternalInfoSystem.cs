/*
 * Describes an external information system and the rules for its customer code and two UID fields.
 * These cover maximum lengths, whether each UID is enabled, its label and whether duplicates are
 * allowed. ToString shows Name.
 */
using System;

namespace Add.Interfaces
{
    [Serializable]
    public class ExternalInfoSystem
    {
        public int ID;
        public string Name;
        public string Description;
        public bool Default;
        public int CustomerCodeMaxLength;
        public int UID1MaxLength;
        public bool UID1Enabled;
        public string UID1Name;
        public int UID2MaxLength;
        public bool UID2Enabled;
        public string UID2Name;
        public bool Uid1AllowDuplicates;
        public bool Uid2AllowDuplicates;
        public override string ToString()
        {
            return Name;
        }
    }
}
