namespace SelraNix
{
    /// <summary>
    /// COSEM interface classes (class_id)
    /// </summary>
    public enum InterfaceClass : ushort
    {
        /// <summary>
        /// Register
        /// </summary>
        Register = 3
    }
}

// Namespaces that callers name in their using lines
namespace SelraNix.Model { }
namespace SelraNix.Attributes { }
namespace SelraNix.CosemClasses { }
