/*
 * Returns the text of one child element of a named sms message in an XML file, which is loaded
 * from disk again on each call.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Web.Hosting;

namespace BELVADEX.Caller.Framework.Utils
{
    public static class MessageHelper
    {
        public static string GetMessageContent(string name,string property)
        {
            // Outside an ASP.NET host MapPath returns null, so the path falls back to
            // Xml/message.xml next to the assembly.
            string filePath = HostingEnvironment.MapPath("~/bin/Xml/message.xml") ?? System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(typeof(MessageHelper).Assembly.CodeBase).LocalPath), "Xml", "message.xml");
            XElement root = XElement.Load(filePath);

            // An unknown name or property leaves a null, and the next access throws.
            XElement content = root.Elements("sms").Descendants("message").Where(x => (string)x.Attribute("name") == name).FirstOrDefault().Element(property);
            return content.Value;
        }
    }
}
