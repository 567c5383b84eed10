/*
 * Lists the type XML files and reads only their DevType header attributes, without deserializing
 * whole files; DevTypesManager uses this for its startup scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Add.Interfaces;

namespace Add.DevTypeRef.Logic
{
    public static class FilesUtils
    {
        public static IEnumerable<DevType> GetTypesFromFile(String fileName)
        {
            using (var srTmp = new StreamReader(fileName))
            {
                // ToArray runs the lazy iterator to the end while the StreamReader is still open.
                return GetDevTypes(srTmp).ToArray();
            }
        }

        /// <summary>
        /// Reads nodes until the DevTypes end tag or the end of input, yielding one DevType per
        /// DevType element built from its seven attributes. A number attribute that is not numeric
        /// throws from Int32.Parse and stops the whole file.
        /// </summary>
        private static IEnumerable<DevType> GetDevTypes(StreamReader sr)
        {
            if (sr == null) throw new ArgumentNullException("sr");
            using (var xrTmp = new XmlTextReader(sr))
            {
                // With no resolver, external resources referenced by the XML are not fetched.
                xrTmp.XmlResolver = null;
                while (xrTmp.NodeType != XmlNodeType.EndElement || xrTmp.Name != "DevTypes")
                {
                    if (xrTmp.Name == "DevType" && xrTmp.NodeType == XmlNodeType.Element)
                    {
                        xrTmp.MoveToAttribute("Producer");
                        string producer = xrTmp.Value;
                        xrTmp.MoveToAttribute("TypeId");
                        int typeId = Int32.Parse(xrTmp.Value);
                        xrTmp.MoveToAttribute("SubType1");
                        int subType1 = Int32.Parse(xrTmp.Value);
                        xrTmp.MoveToAttribute("SubType2");
                        int subType2 = Int32.Parse(xrTmp.Value);
                        xrTmp.MoveToAttribute("ResourceId");
                        int resourceId = Int32.Parse(xrTmp.Value);
                        xrTmp.MoveToAttribute("TypeName");
                        string typeName = xrTmp.Value;
                        xrTmp.MoveToAttribute("Interface");
                        int interfaceId = Int32.Parse(xrTmp.Value);
                        var type = new DevType(producer, typeId, subType1, subType2, resourceId,
                                                                                            typeName, interfaceId);
                        yield return type;
                    }
                    if (!xrTmp.Read())
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Lists top-level *.xml files, user folder first and main folder second; this order
        /// decides which duplicate type key wins in DevTypesManager. A null or empty userXmlPath
        /// contributes no files.
        /// </summary>
        public static string[] GetFiles(ILogger logger, String xmlPath, String userXmlPath)
        {
            var userFilesNames = string.IsNullOrEmpty(userXmlPath)
                                     ? new string[]{}
                                     : Directory.GetFiles(userXmlPath, "*.xml", SearchOption.TopDirectoryOnly);
            var filesNames = Directory.GetFiles(xmlPath, "*.xml", SearchOption.TopDirectoryOnly);
            var files = new string[userFilesNames.Length + filesNames.Length];
            userFilesNames.CopyTo(files, 0);
            filesNames.CopyTo(files, userFilesNames.Length);
            logger.WriteInfo("Found {0} File(s)", files.Length);
            return files;
        }
    }
}
