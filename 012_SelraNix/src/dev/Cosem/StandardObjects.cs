namespace SelraNix
{
    /// <summary>
    /// Standard objects
    /// </summary>
    public abstract class StandardObjects
    {
        protected StandardObjects()
        {
        }

        /// <summary>
        /// Wrapper for StandardObjects.ObjectDefinitions
        /// </summary>
        public abstract class ObjectDefinitions
        {
            /// <summary>
            /// Clock (Class Id);  (Logical Name) 0.0.1.0.0.255
            /// </summary>
            public static readonly ObjectDefinition Clock = new ObjectDefinition(8, new byte[] { 0, 0, 1, 0, 0, 255 });

            protected ObjectDefinitions()
            {
            }
        }

        /// <summary>
        /// Wrapper for StandardObjects.ObjectIdentifiers
        /// </summary>
        public abstract class ObjectIdentifiers
        {
            /// <summary>
            /// The identifier arcs are uint because an arc such as 756 does not fit in a byte.
            /// </summary>
            protected ObjectIdentifiers()
            {
            }

            /// <summary>
            /// MechanismNameLowest;  (Object Identifier) OID 2.16.756.5.8.2.0
            /// </summary>
            public static readonly ObjectIdentifier MechanismNameLowest = new ObjectIdentifier(new uint[] { 2, 16, 756, 5, 8, 2, 0 });
        }

        /// <summary>
        /// Wrapper for StandardObjects.AttributeDescriptors
        /// </summary>
        public abstract class AttributeDescriptors
        {
            /// <summary>
            /// ClockTime below reads ObjectDefinitions.Clock. Each nested class initializes its own
            /// statics on first use, so this cross-class reference does not depend on declaration
            /// order.
            /// </summary>
            protected AttributeDescriptors()
            {
            }

            /// <summary>
            /// Time (of StandardObjects.ObjectDefinitions.Clock;  Basename, Class Id, Logical Name) 8.0.0.1.0.0.255.2
            /// </summary>
            public static readonly AttributeDescriptor ClockTime = new AttributeDescriptor(ObjectDefinitions.Clock, 2);
        }

        /// <summary>
        /// Wrapper for StandardObjects.CaptureObjectDefinitions
        /// </summary>
        public abstract class CaptureObjectDefinitions
        {
            /// <summary>
            /// ClockTime here wraps AttributeDescriptors.ClockTime, so it refers to attribute 2 of
            /// the same class 8 clock definition.
            /// </summary>
            protected CaptureObjectDefinitions()
            {
            }

            /// <summary>
            /// Time (of StandardObjects.ObjectDefinitions.Clock;  Class Id, Logical Name, Attribute Id) 8.0.0.1.0.0.255.2
            /// </summary>
            public static readonly CaptureObjectDefinition ClockTime = new CaptureObjectDefinition(StandardObjects.AttributeDescriptors.ClockTime);
        }

        /// <summary>
        /// Checks whether the attribute is the buffer of a profile generic object
        /// </summary>
        /// <param name="attributeDescriptor">Attribute descriptor</param>
        /// <returns>True for a profile buffer</returns>
        public static bool IsProfileBuffer(AttributeDescriptor attributeDescriptor)
        {
            // The result is true only for class id 7 with attribute 2. Any other class or
            // attribute, including other attributes of class 7, returns false.
            return attributeDescriptor.Object.ClassId == 7 && attributeDescriptor.AttributeId == 2;
        }
    }
}
