using System;

namespace Add.Interfaces
{
    /// <summary>
    /// A structure to store field info in
    /// </summary>
    [Serializable]
    public struct ObjectFieldInfo
    {
        /// <summary>
        /// The name of the filed to be put in the database
        /// </summary>
        public string Name;
        
        /// <summary>
        /// Should be pecified only for types that have variable length: strings and arrays
        /// </summary>
        public int Length;

        /// <summary>
        /// A valuetype that represents a filed
        /// </summary>
        public Type Type;

        /// <summary>
        /// Constructs the object field information
        /// </summary>
        /// <param name="name">The name of the filed to be stored in the database</param>
        /// <param name="length">Should be specified only for types that have variable 
        /// length: strings and arrays</param>
        /// <param name="type">A valuetype that represents a filed</param>
        public ObjectFieldInfo(string name, int length, Type type)
        {
            // Stored as given: nothing here checks Length against Type or requires Type to be
            // non-null.
            Name = name;
            Length = length;
            Type = type;
        }
    }
}
