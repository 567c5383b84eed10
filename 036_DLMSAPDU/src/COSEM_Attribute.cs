/*
 * COSEMAttribute tags a class or field with a COSEM class id, an attribute id, a logical name and
 * an unwrap flag. The two byte-wise constructors pack their six bytes into an array and delegate
 * to the array constructor, and the shorter one sets unwrap to false. The GetCOSEM overloads read
 * the attribute by reflection and return an empty instance instead of null when it is absent.
 */
using System;
using System.Reflection;

namespace AXDR2
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public class COSEMAttribute : Attribute
    {
        public UInt16 ClassId;
        /// <summary>
        /// The array constructor stores whatever array it is given; only the byte-wise constructors
        /// guarantee six bytes.
        /// </summary>
        public byte[] LogicalName;
        public sbyte AttId;
        public bool Unwrap;

	public COSEMAttribute() { }

        public COSEMAttribute(UInt16 classId, sbyte attId, 
            byte logicalName1, byte logicalName2, byte logicalName3, byte logicalName4, byte logicalName5, byte logicalName6, 
            bool unwrap
        )
            : this(classId,attId,new byte[]{logicalName1,logicalName2,logicalName3,logicalName4,logicalName5,logicalName6},unwrap)
        {
        }

        public COSEMAttribute(UInt16 classId, sbyte attId,
            byte logicalName1, byte logicalName2, byte logicalName3, byte logicalName4, byte logicalName5, byte logicalName6 
        )
            : this(classId, attId, new byte[] { logicalName1, logicalName2, logicalName3, logicalName4, logicalName5, logicalName6 }, false)
        {
        }


        public COSEMAttribute(UInt16 classId, sbyte attId, byte[] logicalName, bool unwrap)
        {
            ClassId = classId;
            LogicalName = logicalName;
            AttId = attId;
            Unwrap = unwrap;
        }

        public static COSEMAttribute GetCOSEM(Type type)
        {
            COSEMAttribute attr = (COSEMAttribute)Attribute.GetCustomAttribute(type, typeof(COSEMAttribute));
            // An absent attribute shows up as ClassId 0, AttId 0 and a null LogicalName rather
            // than as null.
            return (COSEMAttribute)(attr != null ? attr : new COSEMAttribute());
        }

        public static COSEMAttribute GetCOSEM(FieldInfo fi)
        {
            COSEMAttribute attr = (COSEMAttribute)Attribute.GetCustomAttribute(fi,typeof(COSEMAttribute));
            return (COSEMAttribute)(attr!=null ? attr: new COSEMAttribute());
        }
    }
}
