/*
 * Holds the state of one type file in the DevTypesManager array: name, load flag, name hash,
 * types, configs, services and three indexes of COSEM objects. Because it is a struct, copies
 * share the arrays and dictionaries but not the field values themselves.
 */
using System;
using System.Collections.Generic;

namespace Add.DevTypeRef.Logic
{
    public struct FileInfo
    {
        public String FileName;
        public Boolean IsLoaded;
        public Byte[] Md5;
        public DevType[] DevTypes;
        public Config[] Configs;
        public Service[] Services;
        public Dictionary<UInt16, List <Cosem_Obj_Base>> ObjByClass;
        public Dictionary<UInt64, List <Cosem_Obj_Base>> ObjByLn;
        public Dictionary<Int32, List <Cosem_Obj_Base>> ObjByCategory;

        /// <summary>
        /// Adds obj to the class, logical-name and category indexes, creating a list the first time
        /// a key is seen. The dictionaries must already exist, and duplicates are not checked.
        /// </summary>
        public void AddObject(Cosem_Obj_Base obj)
        {
            List<Cosem_Obj_Base> lst;
            if (!ObjByClass.TryGetValue(obj.class_id, out lst))
            {
                lst = new List<Cosem_Obj_Base>();
                ObjByClass.Add(obj.class_id, lst);
            }
            lst.Add(obj);
            UInt64 ln = Cosem_Obj_Base.ByteLnToUlong(obj.ln);
            if (!ObjByLn.TryGetValue(ln, out lst))
            {
                lst = new List<Cosem_Obj_Base>();
                ObjByLn.Add(ln, lst);
            }
            lst.Add(obj);
            if (!ObjByCategory.TryGetValue(obj.Category, out lst))
            {
                lst = new List<Cosem_Obj_Base>();
                ObjByCategory.Add(obj.Category, lst);
            }
            lst.Add(obj);
        }
        public override string ToString()
        {
            return FileName;
        }
    }
}
