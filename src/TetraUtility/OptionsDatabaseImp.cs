/*
 * Keeps options in an in-memory XmlDocument laid out as root/section/value, read from DatabasePath
 * or its "_bak" copy and written back by Save through CryptAndZipUtilty. GetValue and SetValue
 * each call Load(false) first, so the file is parsed once unless Load(true) forces a reread. All
 * access to doc happens under padLock. Save moves the current file to the backup path before
 * writing and removes the backup afterwards, and Load prefers a backup when one exists, so an
 * interrupted save falls back to the previous file. Each successful load also copies the language
 * choice into a separate plain-XML file.
 */
using System;
using System.Xml;
using System.IO;
using Pritatro.Common.LogUtility;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Immutable payload for OptionValueChanged: the section and value names passed to SetValue and
    /// the original value object, not the string stored in the XML.
    /// </summary>
    public class OptionValueEventArgs : EventArgs
    {
        public OptionValueEventArgs(string section_name, string value_name, object value) 
        {
            this.section_name = section_name;
            this.value_name = value_name;
            this.value = value;
        }

        public string SectionName
        {
            get { return section_name; }
        }

        public string ValueName
        {
            get { return value_name; }
        }

        public object Value
        {
            get { return value; }
        }

        private string section_name;
        private string value_name;
        private object value;
    }

    internal class OptionsDatabaseImp : IOptionsDatabase
    {
        /// <summary>
        /// Raised by SetValue after every node update, even when the text is unchanged, and invoked
        /// while padLock is held, so handlers run inside the lock.
        /// </summary>
        public event EventHandler<OptionValueEventArgs> OptionValueChanged;

        public string DatabasePath { get; set; }

        /// <summary>
        /// For example, _user_options.dat becomes _user_options.dat_bak.
        /// </summary>
        private string BackDatabasePath
        {
            get
            {
                return DatabasePath + "_bak";
            }
        }

        /// <summary>
        /// Monitor locks are reentrant, which lets Load call GetValue, and so Load again, while it
        /// already holds this lock.
        /// </summary>
        private object padLock = new object(); 

        public void Load(bool force_load)
        {
            lock (padLock)
            {
                string load_path;
                // Save deletes the backup as its last step, so a leftover backup marks an
                // unfinished save: it is treated as the last complete file and the possibly
                // partial main file is deleted. This runs before the doc check below, so it
                // happens on every call while a backup exists.
                if (File.Exists(BackDatabasePath))
                {
                    load_path = BackDatabasePath;
                    if (File.Exists(DatabasePath))
                    {
                        File.Delete(DatabasePath);
                    }
                }
                else
                {
                    load_path = DatabasePath;
                }

                // With neither file present, doc is left as it is, so the first SetValue builds a
                // new document.
                if (!File.Exists(load_path))
                {
                    return;
                }

                // Without force_load an already loaded document is kept; Load(true) rereads the
                // file and discards unsaved SetValue changes.
                if (!force_load && doc != null)
                {
                    return;
                }

                try
                {
                    if (CryptAndZipUtilty.IsXmlFile(load_path))
                    {
                        doc = new XmlDocument();
                        doc.Load(load_path);
                    }
                    else
                    {
                        doc = CryptAndZipUtilty.LoadXmlWhenDebugOrUnmixDecompressXml(load_path);
                    }

                    // The nested GetValue re-enters Load, which returns early because doc is now
                    // set.
                    string selectedLanguage = this.GetValue(LANGUAGE_SECTION_NAME, LANGUAGE_VALUE_NAME);
                    UpdateLanguageSetingIfNeed(LANGUAGE_SECTION_NAME, LANGUAGE_VALUE_NAME, selectedLanguage);
                    
                    return;
                }
                catch (XmlException)
                {
                    // Only XmlException is absorbed, leaving no document so reads fall back to
                    // defaults; other errors from file access or decoding reach the caller.
                    doc = null;
                    return;
                }
            }
        }
        
        /// <summary>
        /// Looks up root/section_name/value_name by XPath, so both names must be plain element
        /// names. A missing document or node yields defaultValue.ToString(), so defaultValue must
        /// not be null there.
        /// </summary>
        public string GetValue(string section_name, string value_name, object defaultValue)
        {
            Load(false);

            lock (padLock)
            {
                if (doc == null)
                {
                    return defaultValue.ToString();
                }

                var item_locator = string.Format("{0}/{1}/{2}", ROOT, section_name, value_name);
                var node = doc.SelectSingleNode(item_locator);
                if (node == null)
                {
                    return defaultValue.ToString();
                }
                return node.InnerText;
            }
        }

        public string GetValue(string section_name, string value_name)
        {
            return GetValue(section_name, value_name, string.Empty);
        }

        /// <summary>
        /// Changes only the in-memory document; nothing reaches disk until Save. A null value is
        /// ignored and raises no event.
        /// </summary>
        public void SetValue(string section_name, string value_name, object value)
        {
            if (value == null)
            {
                return;
            }

            Load(false);

            lock (padLock)
            {
                if (doc == null)
                {
                    doc = new XmlDocument();
                    var declaration = doc.CreateXmlDeclaration("1.0", null, null);
                    doc.AppendChild(declaration);
                    var root = doc.CreateElement(ROOT);
                    doc.AppendChild(root);
                }

                var item_locator = string.Format("{0}/{1}/{2}", ROOT, section_name, value_name);
                var node = doc.SelectSingleNode(item_locator);
                // Missing section and value elements are created in turn, so a value in a new
                // section ends up at root/section/value.
                if (node == null)
                {
                    var section_node = doc.SelectSingleNode(string.Format("{0}/{1}", ROOT, section_name));
                    if (section_node == null)
                    {
                        section_node = doc.CreateElement(section_name);
                        doc.DocumentElement.AppendChild(section_node);
                    }
                    node = doc.CreateElement(value_name);
                    section_node.AppendChild(node);
                }

                node.InnerText = value.ToString();

                if (OptionValueChanged != null)
                {
                    OptionValueChanged(this, new OptionValueEventArgs(section_name, value_name, value));
                }
            }
        }

        /// <summary>
        /// With no document loaded or set, nothing is written and no path check is made.
        /// </summary>
        public void Save()
        {
            lock (padLock)
            {
                if (doc == null)
                {
                    return;
                }

                if (String.IsNullOrEmpty(DatabasePath))
                {
                    throw new CCustomException("empty database path");
                }

                // An older backup is deleted first because File.Move will not overwrite it. If the
                // write then fails, the backup survives and the next Load restores from it.
                if (File.Exists(DatabasePath))
                {
                    if (File.Exists(BackDatabasePath))
                    {
                        File.Delete(BackDatabasePath);
                    }
                    File.Move(DatabasePath, BackDatabasePath);
                }

                CryptAndZipUtilty.SaveXmlAndCompressMix(doc, DatabasePath);
                if (File.Exists(BackDatabasePath))
                {
                    File.Delete(BackDatabasePath);
                }
            }
        }

        /// <summary>
        /// Convert.ToBoolean accepts only "True" or "False", in any letter case; for example "1" or
        /// "yes" throw and give fallbackValue, as does a missing or empty value.
        /// </summary>
        public bool GetValue2Bool(string section_name, string value_name, bool fallbackValue)
        {
            string str = this.GetValue(section_name, value_name);
            if (string.IsNullOrEmpty(str))
            {
                return fallbackValue;
            }

            try
            {
                return Convert.ToBoolean(str);
            }
            catch (System.Exception)
            {
                return fallbackValue;
            }
        }

        /// <summary>
        /// Acts only for the language option with a non-empty value. It writes an uncompressed XML
        /// file in FileSystem.BinDir and logs any failure instead of throwing, so it cannot break
        /// Load.
        /// </summary>
        private void UpdateLanguageSetingIfNeed(string section_name, string value_name, string selectedLanguage)
        {
            if (section_name != LANGUAGE_SECTION_NAME ||
                value_name != LANGUAGE_VALUE_NAME || 
                string.IsNullOrEmpty(selectedLanguage)
            )
            {
                return;
            }

            try
            {
                string LANGUAGE_PATH = Path.Combine(FileSystem.BinDir, "_user_language.dat");

                XmlDocument xmlDoc = null;

                // A new file gets the same declaration-plus-root layout, so the helper's
                // root/section/value lookup works in both branches.
                if (!File.Exists(LANGUAGE_PATH))
                {
                    xmlDoc = new XmlDocument();
                    var declaration = xmlDoc.CreateXmlDeclaration("1.0", null, null);
                    xmlDoc.AppendChild(declaration);
                    var root = xmlDoc.CreateElement(ROOT);
                    xmlDoc.AppendChild(root);

                    this.SaveLanguageOptionToXmlFile(xmlDoc, section_name, value_name, selectedLanguage);
                }
                else
                {
                    xmlDoc = new XmlDocument();
                    xmlDoc.Load(LANGUAGE_PATH);

                    this.SaveLanguageOptionToXmlFile(xmlDoc, section_name, value_name, selectedLanguage);
                }

                xmlDoc.Save(LANGUAGE_PATH);
            }
            catch (Exception ex)
            {
                string errMsg = "Met exception during update _user_language.dat, the exception is: " + ex.Message;
                LogManager
                    .GetLogger(TetraCommConstants.COMM_LOGGER_NAME)
                    .Error(errMsg);
            }
        }

        /// <summary>
        /// Uses the same find-or-create steps as SetValue on the given document, but raises no
        /// event; empty arguments leave the document unchanged.
        /// </summary>
        private void SaveLanguageOptionToXmlFile(XmlDocument xmlDoc, string section_name, string value_name, string selectedLanguage)
        {
            if (xmlDoc == null || string.IsNullOrEmpty(section_name) || 
                string.IsNullOrEmpty(value_name) || string.IsNullOrEmpty(selectedLanguage))
            {
                return;
            }

            var item_locator = string.Format("{0}/{1}/{2}", ROOT, section_name, value_name);
            var node = xmlDoc.SelectSingleNode(item_locator);
            if (node == null)
            {
                var section_node = xmlDoc.SelectSingleNode(string.Format("{0}/{1}", ROOT, section_name));
                if (section_node == null)
                {
                    section_node = xmlDoc.CreateElement(section_name);
                    xmlDoc.DocumentElement.AppendChild(section_node);
                }
                node = xmlDoc.CreateElement(value_name);
                section_node.AppendChild(node);
            }

            node.InnerText = selectedLanguage;
        }

        private readonly string LANGUAGE_SECTION_NAME = "OPTIONS_GENERAL_SECTION";
        private readonly string LANGUAGE_VALUE_NAME = "language_selection_abbr";
        private const string ROOT = "root";
        private XmlDocument doc;
    }
}
