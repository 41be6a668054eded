/*
 * Reads and writes key/value settings stored as add elements under /configuration/appSettings of
 * an XML file. Each call loads the file again through Load and finds the first add whose key
 * matches through FindItem, so nothing is cached between calls. UpdateConfValue writes the whole
 * document back after setting the value, adding the element first when the key is absent.
 */
using System;
using System.IO;
using System.Xml;

namespace Common
{
    /// <summary>
    /// 读写配置文件 appSettings 节中的 add key/value 项
    /// </summary>
    public static class AppConfiguration
    {
        /// <summary>
        /// 读取配置项，项不存在时返回空串
        /// </summary>
        public static String GetConfValue(String file, String key)
        {
            XmlElement item = FindItem(Load(file), key);
            return item == null ? "" : item.GetAttribute("value");
        }

        /// <summary>
        /// 修改配置项（不存在则添加）并保存文件
        /// </summary>
        public static void UpdateConfValue(String file, String key, String value)
        {
            XmlDocument doc = Load(file);
            XmlElement item = FindItem(doc, key);
            if (item == null)
            {
                item = doc.CreateElement("add");
                item.SetAttribute("key", key);
                // The file must already contain /configuration/appSettings, because the new add
                // element is appended to it directly.
                doc.SelectSingleNode("/configuration/appSettings").AppendChild(item);
            }
            item.SetAttribute("value", value);
            doc.Save(LocalPath(file));
        }

        private static String LocalPath(String file)
        {
            // Turns Windows separators into the platform's, so a path such as .\app.config also
            // opens on Linux; on Windows the string comes back unchanged.
            return file.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static XmlDocument Load(String file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(LocalPath(file));
            return doc;
        }

        private static XmlElement FindItem(XmlDocument doc, String key)
        {
            // Scans in document order and returns the first match, so a later add with the same
            // key is never read or updated.
            foreach (XmlElement item in doc.SelectNodes("/configuration/appSettings/add"))
            {
                if (item.GetAttribute("key") == key)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
