/*
 * Loads a per-page XML text template and exposes the entries for the current user's language. The
 * constructors and Load build a file path from a folder named by an appSettings key, parse the
 * file, and select the language element whose lang attribute matches the session's "lang" value,
 * or the configured default when the session has none. Key, Html and Nodes then read entries from
 * that element. Load swaps the file but keeps the language chosen at construction.
 */
using System;
using System.Xml;
using System.Web;
using System.Configuration;

namespace Utility.Lang
{
    public class LangTemplet
    {
        string path;
        string lang;
        private XmlDocument doc;
        /// <summary>
        /// Selected language element; null when the file has none for the current language.
        /// </summary>
        private XmlNode nod;

        public XmlDocument Doc
        {
            get { return doc; }
            set { doc = value; }
        }

        public XmlNode Nod
        {
            get { return nod; }
            set { nod = value; }
        }

        
        /// <summary>
        /// 自动加载Templet目录下以类型名为名的xml文件
        /// </summary>
        public LangTemplet(Type type)
            : this(type,"templet")
        {

        }

        /// <summary>
        /// The page type name is mapped to a relative path. For example, admin_user_aspx becomes
        /// admin_user.xml after the first Replace and admin/user.xml after the second.
        /// </summary>
        public LangTemplet(Type type, string templet)
        {
            string tempPath = ConfigurationManager.AppSettings[templet];
            path = HttpContext.Current.Server.MapPath(tempPath
                + type.Name.Replace("_aspx", ".xml").Replace("_", "/"));
            // The session value wins. The appSettings "lang" value is only the fallback.
            lang = HttpContext.Current.Session["lang"] == null ? ConfigurationManager.AppSettings["lang"] : HttpContext.Current.Session["lang"].ToString();
            doc = new XmlDocument();
            // With no resolver, DTDs or external entities referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(path);
            // The document's last child is the root element unless something follows it. No match
            // leaves nod null, and the readers then return null.
            nod = doc.LastChild.SelectSingleNode("language[@lang='" + lang + "']");
        }

        /// <summary>
        /// ".xml" is added only when missing, so "menu" and "menu.xml" load the same file from the
        /// "templet" folder.
        /// </summary>
        public LangTemplet(string fname)
        {
            if (!fname.EndsWith(".xml"))
            {
                fname += ".xml";
            }
            path = HttpContext.Current.Server.MapPath(ConfigurationManager.AppSettings["templet"] + fname);
            lang = HttpContext.Current.Session["lang"] == null ? ConfigurationManager.AppSettings["lang"] : HttpContext.Current.Session["lang"].ToString();
            doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);
            nod = doc.LastChild.SelectSingleNode("language[@lang='" + lang + "']");
        }

        public LangTemplet(string fname, string templet)
        {
            if (!fname.EndsWith(".xml"))
            {
                fname += ".xml";
            }
            path = HttpContext.Current.Server.MapPath(ConfigurationManager.AppSettings[templet] + fname);
            lang = HttpContext.Current.Session["lang"] == null ? ConfigurationManager.AppSettings["lang"] : HttpContext.Current.Session["lang"].ToString();
            doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);
            nod = doc.LastChild.SelectSingleNode("language[@lang='" + lang + "']");
        }


        private string GetTempLet(Type type)
        {
            return ConfigurationManager.AppSettings["templet"];
        }


        /// <summary>
        /// Reuses the existing document, so it must not be called after Close, which sets doc to
        /// null.
        /// </summary>
        public void Load(string fname)
        {
            if (!fname.EndsWith(".xml"))
            {
                fname += ".xml";
            }
            path = HttpContext.Current.Server.MapPath(ConfigurationManager.AppSettings["templet"] + fname);
            doc.Load(path);
            nod = doc.LastChild.SelectSingleNode("language[@lang='" + lang + "']");
        }

        public void Load(Type type)
        {
            Load(type, "templet");
        }

        public void Load(Type type, string templet)
        {
            // The type name is mapped the same way as in the constructor, and the result already
            // ends in .xml.
            Load(type.Name.Replace("_aspx", ".xml").Replace("_", "/"), templet);
        }

        public void Load(string fname, string templet)
        {
            if (!fname.EndsWith(".xml"))
            {
                fname += ".xml";
            }
            path = HttpContext.Current.Server.MapPath(ConfigurationManager.AppSettings[templet] + fname);
            doc.Load(path);
            nod = doc.LastChild.SelectSingleNode("language[@lang='" + lang + "']");
        }

        /// <summary>
        /// Drops both references. The instance cannot load again afterwards.
        /// </summary>
        public void Close()
        {
            nod = null;
            doc = null;
        }

        /// <summary>
        /// nodename is an XPath relative to the language element.
        /// </summary>
        public XmlNodeList Nodes(string nodename)
        {
            if (nod == null)
            {
                return null;
            }
            return nod.SelectNodes(nodename);
        }

        public string Key(string name)
        {
            if (nod == null)
            {
                return null;
            }
            // A matching key must carry a value attribute, otherwise reading it throws.
            XmlNode n = nod.SelectSingleNode("field/key[@name='" + name + "']");
            if (n != null)
            {
                return n.Attributes["value"].Value;
            }
            return null;
        }

        public string Html(string name)
        {
            if (nod == null)
            {
                return null;
            }
            // Returns the tag's text content, with markup removed.
            XmlNode n = nod.SelectSingleNode("html/tag[@name='" + name + "']");
            if (n != null)
            {
                return n.InnerText;
            }
            return null;
        }
    }
}
