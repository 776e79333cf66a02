using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace SkyscraperClientHost.Util
{
    public class UPIUtilitySCH
    {
        public static VersionConfig GetUPIConfig()
        {
            string product = "REVIT";
            string release = string.Empty;
            string master = string.Empty;
            string build = string.Empty;

            try
            {
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string xmlPath = Path.Combine(path, @"UPI\upiconfig.xml");
                SimpleLog.Message("SkyscraperClientHost",$"UpiConfig: {xmlPath}");
                string xml = File.ReadAllText(xmlPath);

                XDocument doc = XDocument.Parse(xml);
                // Values come from the next sibling node, so a comment or text node placed between
                // a key and its value makes the cast throw, which ends parsing through the catch.
                var elements = doc.Descendants("upi_element");
                foreach (var element in elements)
                {
                    var childElements = element.Elements();
                    foreach (var child in childElements)
                    {
                        if (child.Attributes("value").Count() != 0)
                        {
                            string valueTag = child.Attribute("value").Value;

                            switch (valueTag)
                            {
                                case ("productline"):
                                    product = GetNextAttributeString(child);
                                    break;
                                case ("release"):
                                    release = GetNextAttributeString(child);
                                    break;
                                case ("master"):
                                    master = GetNextAttributeString(child);
                                    break;
                                case ("build"):
                                    // The tag straight after doesn't have a value attribute
                                    // Instead it has a path attribute to the DLL version
                                    var grandChildren = ((XElement)child.NextNode).DescendantNodes();
                                    // Only descendants whose name attribute is FileAttributeReader
                                    // supply a path; if several do, the last one read sets build.
                                    foreach (XElement grandChild in grandChildren)
                                    {
                                        if (grandChild.Attribute("name").Value.Equals("FileAttributeReader"))
                                        {
                                            string upiPath = grandChild.Attribute("path").Value;
                                            string filePath = (path + "\\UPI\\" + upiPath);
                                            if(!File.Exists(filePath))
                                            {
                                                SimpleLog.Message("SkyscraperClientHost", $"UpiConfig: {filePath} not found, trying parent directory");
                                                // Remove(0, 3) drops a three-character prefix and
                                                // resolves the rest against the assembly folder, so
                                                // "..\Lib\A.dll" becomes "Lib\A.dll", the same file
                                                // as seen from the UPI folder's parent.
                                                filePath = (path + "\\" + upiPath.Remove(0, 3));
                                            }
                                            // FileVersion comes from the file's version resource
                                            // and is null when the file has none.
                                            build = FileVersionInfo.GetVersionInfo(filePath).FileVersion;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }

            }catch(Exception e)
            {
                // Only the top-level message is logged; fields set before the failure keep their
                // values.
                SimpleLog.Message("SkyscraperClientHost",$"UpiConfig: {e.Message}");
            }

            return new VersionConfig()
            {
                Product = product,
                Release = release,
                Master = master,
                Build = build
            };
        }

        /// <summary>
        /// Returns the value attribute of the node after the given element, or an empty string if
        /// there is no next node or it has no value attribute.
        /// </summary>
        private static string GetNextAttributeString(XElement element)
        {
            if (element.NextNode != null && ((XElement)element.NextNode).Attribute("value") != null)
            {
                return ((XElement)element.NextNode).Attribute("value").Value;
            }
            return "";
        }
    }

    public class VersionConfig
    {
        public string Product { get; set; }
        public string Release { get; set; }
        public string Master { get; set; }
        public string Build { get; set; }
    }
}
