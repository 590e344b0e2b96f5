/*
 * Returns a text snippet from an XML file, chosen by message name and child element name, and
 * reads the file from disk on every call.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;

namespace BELVADEX.Caller.Framework.Utils
{
    public class DescrptionHelper
    {
        public static string GetDescrptionContent(string name, string property)
        {
            // MapPath returns null outside ASP.NET hosting, so the fallback looks beside the
            // assembly.
            string xmlFile = HostingEnvironment.MapPath("~/bin/Xml/message.xml") ?? System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(typeof(DescrptionHelper).Assembly.CodeBase).LocalPath), "Xml", "message.xml");
            XElement root = XElement.Load(xmlFile);
            // With no matching message, or no child named property, a NullReferenceException
            // follows instead of an empty result.
            XElement experience =
                (from employee in root.Elements("descrption").Descendants("message")
                 where (string)employee.Attribute("name") == name
                 select employee).FirstOrDefault().Element(property);
            return experience.Value;
        }
    }
}
