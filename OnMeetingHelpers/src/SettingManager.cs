/*
 * Keeps application settings as name/value pairs in a static dictionary loaded from and saved to
 * AppSettings.xml in the given directory, whose path must end with a separator since it is joined
 * by concatenation. Load must run first: Get answers null until then, and Set and SaveChanges use
 * the dictionary directly. Both file methods swallow errors unless throwException is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace OnMeetingHelpers
{
    public class SettingManager
    {
        private static Dictionary<string, string> Settings { set; get; }

        /// <summary>
        /// Expects a root appSettings with add elements, each with a non-empty name attribute and
        /// the value as inner text; a later duplicate name overwrites the earlier one.
        /// </summary>
        public static void Load(string applicationDirectory, bool throwException = false)
        {
            try
            {
                var path = applicationDirectory + "AppSettings.xml";
                if (!File.Exists(path))
                    throw new Exception(string.Format(Resources.Strings.Language.Msg_AppSettingsNotFound, applicationDirectory));

                var doc = new XmlDocument();
                doc.Load(path);
                var nodeList = doc.SelectNodes("appSettings/add");
                if (nodeList == null || nodeList.Count == 0)
                    throw new Exception(Resources.Strings.Language.Msg_AppSettingsInvalid);
                // Assigned before the entries are checked, so a bad entry midway leaves the
                // earlier ones loaded.
                Settings = new Dictionary<string, string>();
                foreach (XmlNode node in nodeList)
                {
                    if (node.Attributes?["name"] == null)
                        throw new Exception(Resources.Strings.Language.Msg_AppSettingsInvalid);
                    var name = node.Attributes["name"].Value;
                    if (string.IsNullOrEmpty(name))
                        throw new Exception(Resources.Strings.Language.Msg_AppSettingsInvalid);
                    if (Settings.ContainsKey(name))
                        Settings[name] = node.InnerText;
                    else
                        Settings.Add(name, node.InnerText);
                }
            }
            catch (Exception e)
            {
                // On failure the caught error's message is formatted into the failed-load message
                // of a new exception.
                if (throwException)
                    throw new Exception(string.Format(Resources.Strings.Language.Msg_LoadAppSettingsFailed, e.Message));
            }
        }

        public static string Get(string key)
        {
            if (string.IsNullOrEmpty(key) || Settings == null || !Settings.ContainsKey(key))
                return null;
            return Settings[key];
        }

        public static void Set(string key, string value)
        {
            if (Settings.ContainsKey(key))
                Settings[key] = value;
            else
                Settings.Add(key, value);
        }

        /// <summary>
        /// Rebuilds the whole file from the dictionary, so entries not in Settings are dropped and
        /// any comments in the file are lost.
        /// </summary>
        public static void SaveChanges(string applicationDirectory, bool throwException = false)
        {
            try
            {
                var doc = new XmlDocument();
                //XmlDeclaration
                var xmlDeclaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                doc.AppendChild(xmlDeclaration);
                //Root Node
                var root = doc.CreateElement("appSettings");
                doc.AppendChild(root);
                foreach (var key in Settings.Keys)
                {
                    var addNode = doc.CreateElement("add"); //Add Node
                    var nameAttribute = doc.CreateAttribute("name");
                    nameAttribute.Value = key;
                    addNode.Attributes.Append(nameAttribute);
                    addNode.InnerText = Settings[key];
                    root.AppendChild(addNode);
                }

                doc.Save(applicationDirectory + "AppSettings.xml");
            }
            catch (Exception)
            {
                // Rethrows with the original stack only when asked; otherwise a failed save goes
                // unnoticed by the caller.
                if (throwException)
                    throw;
            }
        }
    }
}
