/*
 * Keeps the program's settings in memory and moves them between two XML files and the settings
 * forms. The constructor seeds default settings and the fixed set of scripts, then fills two
 * static lookup tables from files in the application's startup folder. LoadSettings and LoadConst
 * overwrite the in-memory values from settings.xml and app_const.xml, and SaveSettings and
 * SaveConst write them back. The remaining public methods copy values between form controls or
 * grids and the fields m_alSettings, m_alUsers, m_aScriptsSVH and errorList. The static FORMS
 * fields mirror the FORMAT, USER and LIC settings: LoadSettings copies the settings into them, and
 * SaveSettings copies them back before writing.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.DataModels;




namespace lorreVik
{
    /// <summary>
    /// The static getters below read dictionaries that only the constructor fills, so a Config must
    /// be constructed before they are called.
    /// </summary>
    class Config
    {
        #region .    FORMS   .

        /// <summary>
        /// Process-wide copies of three settings; because SaveSettings writes these fields over
        /// m_alSettings, a change made here between a load and a save is what ends up in the file.
        /// </summary>
        public struct FORMS
        {
            /// <summary>
            /// Set from m_alSettings["FORMAT"] at the end of a successful LoadSettings.
            /// </summary>
            static public string FORMAT;
            static public string USER;
            static public string LIC;
        }

        #endregion

        #region .    объявление переменных   .

        /// <summary>
        /// Built in the constructor as settings.xml under the given start path; read by
        /// LoadSettings and overwritten by SaveSettings.
        /// </summary>
        public string m_SettingFileName;        // имя файла с параметрами, содержащий звпись о действи, выполняемом при приеме документа
        /// <summary>
        /// app_const.xml under the start path; LoadConst does nothing if it is absent, and
        /// SaveConst creates or overwrites it.
        /// </summary>
        public string m_ConstFileName;

        /// <summary>
        /// SortedList keeps keys in ordinal-sorted order, so SaveSettings writes elements
        /// alphabetically by key. Values start as int, bool or string defaults but become strings
        /// after LoadSettings or a copy back from the form, which is why readers go through
        /// ToString before parsing.
        /// </summary>
        public SortedList m_alSettings = new SortedList();            // параметры конфигурации
        /// <summary>
        /// Holds ed2user objects; LoadSettings and GetSetttingsFromForm rebuild it from scratch
        /// rather than merging.
        /// </summary>
        public ArrayList m_alUsers = new ArrayList();                 // массив (ед2 клиентов)
        /// <summary>
        /// Keyed by script code and kept in insertion order, so the save and grid code can walk it
        /// by integer index while the load code looks entries up by code. Only the codes added in
        /// the constructor exist; codes from the file or grid that are not registered are ignored.
        /// </summary>
        public OrderedDictionary m_aScriptsSVH = new OrderedDictionary();

        /// <summary>
        /// Static and reassigned on every construction, so the most recently constructed Config
        /// decides what getXmlDocDescription returns.
        /// </summary>
        private static Dictionary<string, string> xmldocDescriptions;
        private static Dictionary<string, string> xmldocDoMessages;
        /// <summary>
        /// Condition rows for both grids; the Type value "DO1" or "DO2" decides which grid a row is
        /// shown in and written from.
        /// </summary>
        public List<DocError> errorList = new List<DocError>();


        #endregion

        #region .    КОНСТРУКТОР     .

        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Конструктор покласса - объявление переменных, задание параметров по умолчанию
        /// </summary>
        /// <param name="n_StartPath">Путь к исполняемому ехе-файлу</param>
        //-----------------------------------------------------------------------------------------------
        public Config(string n_StartPath)
        {
            //Доступные сценарии СВХ в локальной папке. Пока только такой.
            m_aScriptsSVH.Add("SC_OTKAZ", new ed2ScriptElement(false, "Отказ в регистрации ДО-1 (CMN.13019)", "SC_OTKAZ"));
            // Every entry is created with false as its first argument and with its dictionary key
            // repeated as the last argument; lookups from the file and the script grid find
            // entries only by that key.
            m_aScriptsSVH.Add("SC_OTKAZ_DO2", new ed2ScriptElement(false, "Отказ в регистрации ДО-2 (CMN.13019)", "SC_OTKAZ_DO2"));
            m_aScriptsSVH.Add("SC_OTKAZ_DO3", new ed2ScriptElement(false, "Отказ в регистрации ДО-3 (CMN.13019)", "SC_OTKAZ_DO3"));
            m_aScriptsSVH.Add("SC_OTKAZUSL", new ed2ScriptElement(false, "Отказ в регистрации ДО-1/ДО-2 по условию (CMN.13019)", "SC_OTKAZUSL"));
            m_aScriptsSVH.Add("SC_OTKAZ_ACT", new ed2ScriptElement(false, "Отказ в регистрации комерческого акта (CMN.13022)", "SC_OTKAZ_ACT"));
            m_aScriptsSVH.Add("SC_OTKAZ_PISMO", new ed2ScriptElement(false, "Отказ в регистрации письма владельца СВХ (CMN.13022)", "SC_OTKAZ_PISMO"));
            m_aScriptsSVH.Add("SC_OTKAZ_OTMENA", new ed2ScriptElement(false, "Отказ отмены ДО-1 (CMN.13040)", "SC_OTKAZ_OTMENA"));
            m_aScriptsSVH.Add("SC_OTKAZ_DO2_OTMENA", new ed2ScriptElement(false, "Отказ отмены ДО-2 (CMN.13040)", "SC_OTKAZ_DO2_OTMENA"));
            m_aScriptsSVH.Add("SC_OTKAZ_DO3_OTMENA", new ed2ScriptElement(false, "Отказ отмены ДО-3 (CMN.13040)", "SC_OTKAZ_DO3_OTMENA"));
            m_aScriptsSVH.Add("SC_VIPUSK", new ed2ScriptElement(false, "Уведомление о выпуске (CMN.13014)", "SC_VIPUSK"));
            m_aScriptsSVH.Add("SC_DOSMOTR", new ed2ScriptElement(false, "Уведомление о несоответствии (CMN.13035)", "SC_DOSMOTR"));
            m_aScriptsSVH.Add("SC_CLOSEPROC", new ed2ScriptElement(false, "Закрывать процедуру ДО-1, ДО-2 и ДО-3 (CMN.13042)", "SC_CLOSEPROC"));
            
            //Формирование имен файлов параметров и формата передач
            m_SettingFileName = Path.Combine(n_StartPath, "settings.xml");
            // Both file names use the start path passed in, while the lookup files loaded below
            // use Application.StartupPath.
            m_ConstFileName = Path.Combine(n_StartPath, "app_const.xml");
            //Установка значений по умолчанию для параметров
            m_alSettings.Clear();
            // Form controls are synchronised only for keys already present in m_alSettings, so a
            // control is bound only when its Name matches one of these defaults or an element
            // loaded from the file.
            m_alSettings.Add("txtSendInerval", 10);
            m_alSettings.Add("FORMAT", "");
            m_alSettings.Add("USER", "");
            m_alSettings.Add("LIC", "");
            // Stored as a bool here but as the string "True" or "False" after the script form
            // writes it; bool.Parse(ToString()) accepts both forms.
            m_alSettings.Add("XSDVALIDATE", false);
            // Neither load is wrapped in a try, so a missing or malformed xmldoc_Description.xml
            // or messages.xml makes the constructor throw.
            xmldocDescriptions = loadXmlDocDescriptions();
            xmldocDoMessages = loadXmlMessages();
        }


        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Получает значения из класса и записывает в таблицу
        /// </summary>
        //-----------------------------------------------------------------------------------------------
        public void SetDataToForm(frmConst ifrmConst)
        {
            // Two passes keep each grid's rows in errorList order: the first adds DO1 entries to
            // dgvDO1USl, the second adds DO2 entries to dgvDO2USl, and entries with any other Type
            // are not shown. Rows are appended to whatever the grids already hold.
            foreach (DocError docError in errorList)
            {
                if (docError.Type == "DO1")
                {
                    // Column order Usl1, Str1, Usl2, Str2, Description matches the column indexes
                    // 0 to 4 that SetSettingsToClass reads back.
                    ifrmConst.dgvDO1USl.Rows.Add(
                        docError.Usl1,
                        docError.Str1,
                        docError.Usl2,
                        docError.Str2,
                        docError.Description);
                }
            }
            foreach (DocError docError in errorList)
            {
                if (docError.Type == "DO2")
                {
                    ifrmConst.dgvDO2USl.Rows.Add(
                        docError.Usl1,
                        docError.Str1,
                        docError.Usl2,
                        docError.Str2,
                        docError.Description);
                }
            }
        }

        /// <summary>
        /// Получает значения из таблицы и записывает в класс
        /// </summary>
        //-----------------------------------------------------------------------------------------------
        public void SetSettingsToClass(frmConst ifrmConst)
        {
            // The list is rebuilt from the two grids alone, so entries with a Type other than DO1
            // or DO2 are dropped here.
            errorList.Clear();

            if (ifrmConst.dgvDO1USl.Rows.Count > 0)
            {
                for (int i = 0; i < ifrmConst.dgvDO1USl.Rows.Count; i++)
                {
                    // A row is kept only when column 1 (Str1) has a value, which skips rows left
                    // blank, such as an empty new-entry row. Missing check cells become false and
                    // missing text cells become empty strings; check values are parsed from their
                    // "True"/"False" text.
                    if (ifrmConst.dgvDO1USl[1, i].Value != null)
                    {
                        errorList.Add(new DocError
                        {
                            Usl1 = (ifrmConst.dgvDO1USl[0, i].Value != null ? bool.Parse(ifrmConst.dgvDO1USl[0, i].Value.ToString()) : false),
                            Str1 = (ifrmConst.dgvDO1USl[1, i].Value != null ? ifrmConst.dgvDO1USl[1, i].Value.ToString() : ""),
                            Usl2 = (ifrmConst.dgvDO1USl[2, i].Value != null ? bool.Parse(ifrmConst.dgvDO1USl[2, i].Value.ToString()) : false),
                            Str2 = (ifrmConst.dgvDO1USl[3, i].Value != null ? ifrmConst.dgvDO1USl[3, i].Value.ToString() : ""),
                            Description = (ifrmConst.dgvDO1USl[4, i].Value != null ? ifrmConst.dgvDO1USl[4, i].Value.ToString() : ""),
                            Type = "DO1"
                        });
                    }
                }

            }
            // DO2 rows are appended after all DO1 rows, so SaveConst writes DO1 entries first.
            if (ifrmConst.dgvDO2USl.Rows.Count > 0)
            {
                for (int i = 0; i < ifrmConst.dgvDO2USl.Rows.Count; i++)
                {
                    if (ifrmConst.dgvDO2USl[1, i].Value != null)
                    {
                        errorList.Add(new DocError
                        {
                            Usl1 = (ifrmConst.dgvDO2USl[0, i].Value != null ? bool.Parse(ifrmConst.dgvDO2USl[0, i].Value.ToString()) : false),
                            Str1 = (ifrmConst.dgvDO2USl[1, i].Value != null ? ifrmConst.dgvDO2USl[1, i].Value.ToString() : ""),
                            Usl2 = (ifrmConst.dgvDO2USl[2, i].Value != null ? bool.Parse(ifrmConst.dgvDO2USl[2, i].Value.ToString()) : false),
                            Str2 = (ifrmConst.dgvDO2USl[3, i].Value != null ? ifrmConst.dgvDO2USl[3, i].Value.ToString() : ""),
                            Description = (ifrmConst.dgvDO2USl[4, i].Value != null ? ifrmConst.dgvDO2USl[4, i].Value.ToString() : ""),
                            Type = "DO2"
                        });
                    }
                }

            }

        }
        #endregion

        #region .    ЗАГРУЗКА / СОХРАНЕНИЕ ОБЩИХ ПАРАМЕТРОВ   .

        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Загрузка параметров из xml-файла
        /// </summary>
        //-----------------------------------------------------------------------------------------------
        public void LoadSettings()
        {
            //Создание экземпляра класса xml-документа
            XmlDocument iXmlDoc = new XmlDocument();
            //Загрузка файла с параметрами
            try
            {
                // A missing or unparsable file returns at once, leaving the defaults, users and
                // script flags as they are and skipping the FORMS update at the end.
                iXmlDoc.Load(m_SettingFileName);
            }
            catch
            { return; }
            // Item(1) expects the XML declaration at index 0 and the SETTINGS root at index 1, the
            // layout SaveSettings produces.
            if (iXmlDoc.ChildNodes.Count > 0)
            {
                // Every root child other than USERS and SCRIPTS_SVH is stored as text under its
                // element name, so defaults are replaced by strings (10 becomes "10"), and
                // elements with no default are added as new keys.
                for (int i = 0; i < iXmlDoc.ChildNodes.Item(1).ChildNodes.Count; i++)
                {
                    //Загрузка параметров (все кроме "пользователей")
                    if (iXmlDoc.ChildNodes.Item(1).ChildNodes[i].Name != "USERS" && iXmlDoc.ChildNodes.Item(1).ChildNodes[i].Name != "SCRIPTS_SVH")
                        m_alSettings[iXmlDoc.ChildNodes.Item(1).ChildNodes[i].Name] = iXmlDoc.ChildNodes.Item(1).ChildNodes[i].InnerText;
                }
            }
            // Cleared before checking for USERS, so a file without that element leaves the user
            // list empty.
            m_alUsers.Clear();
            if (iXmlDoc.ChildNodes.Item(1)["USERS"] != null)
            {
                //Загрузка параметров "пользователей"
                for (int i = 0; i < iXmlDoc.ChildNodes.Item(1)["USERS"].ChildNodes.Count; i++)
                {
                    // Each USER child must contain NAME, USERID, NOTACTIVE, INPATH and OUTPATH,
                    // and NOTACTIVE must read "True" or "False" (bool.Parse ignores case);
                    // otherwise an exception is thrown.
                    m_alUsers.Add(new ed2user(
                        iXmlDoc.ChildNodes.Item(1)["USERS"].ChildNodes[i]["NAME"].InnerText,
                        iXmlDoc.ChildNodes.Item(1)["USERS"].ChildNodes[i]["USERID"].InnerText,
                        bool.Parse(iXmlDoc.ChildNodes.Item(1)["USERS"].ChildNodes[i]["NOTACTIVE"].InnerText),
                        iXmlDoc.ChildNodes.Item(1)["USERS"].ChildNodes[i]["INPATH"].InnerText,
                        iXmlDoc.ChildNodes.Item(1)["USERS"].ChildNodes[i]["OUTPATH"].InnerText
                        ));
                }
            }

            if (iXmlDoc.ChildNodes.Item(1)["SCRIPTS_SVH"] != null)
            {
                //Загрузка параметров (Возможные скрипты СВХ)
                for (int i = 0; i < iXmlDoc.ChildNodes.Item(1)["SCRIPTS_SVH"].ChildNodes.Count; i++)
                {
                    // The OrderedDictionary indexer returns null for an unknown key, so scripts in
                    // the file that the constructor did not register are skipped, and registered
                    // scripts missing from the file keep their current flag.
                    if (m_aScriptsSVH[iXmlDoc.ChildNodes.Item(1)["SCRIPTS_SVH"].ChildNodes[i]["NAME"].InnerText] != null)
                    {
                        ((ed2ScriptElement)m_aScriptsSVH[iXmlDoc.ChildNodes.Item(1)["SCRIPTS_SVH"].ChildNodes[i]["NAME"].InnerText]).m_sIsActive =
                            bool.Parse(iXmlDoc.ChildNodes.Item(1)["SCRIPTS_SVH"].ChildNodes[i]["VAL"].InnerText);
                    }
                }
            }
            //устанавливаем значения полей формата и лицензии по умолчанию
            Config.FORMS.FORMAT = m_alSettings["FORMAT"].ToString();
            // These keys always exist because the constructor seeds them, so the lookups cannot
            // return null.
            Config.FORMS.LIC = m_alSettings["LIC"].ToString();
            Config.FORMS.USER = m_alSettings["USER"].ToString();
        }

        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Загрузка описаний doctype Журнала сообщений
        /// </summary>
        //-----------------------------------------------------------------------------------------------
        private static Dictionary<string, string> loadXmlDocDescriptions()
        {
            // Maps each ModeID to its Description; a repeated ModeID keeps the last description,
            // because the indexer overwrites rather than throws.
            Dictionary<string, string> res = new Dictionary<string, string>();

            //Создание экземпляра класса xml-документа
            XmlDocument iXmlDoc = new XmlDocument();
            //Загрузка файла с параметрами
            iXmlDoc.Load(Path.Combine(Application.StartupPath, "xmldoc_Description.xml"));

            // ChildNodes[1] is taken as the root that follows the declaration; each child must
            // have ModeID and Description elements.
            foreach (XmlNode xmlnode in iXmlDoc.ChildNodes[1])
            {
                res[xmlnode["ModeID"].InnerText] = xmlnode["Description"].InnerText;
            }

            return res;
        }

        /// <summary>
        /// Returns the stored description, or the fallback text "нет описания" when the ID is
        /// unknown; a null docID makes TryGetValue throw.
        /// </summary>
        public static string getXmlDocDescription(string docID)
        {
            string res;
            xmldocDescriptions.TryGetValue(docID, out res);
            if (res == null)
            {
                res = "нет описания";
            }
            return res;
        }

        /// <summary>
        /// Same layout as loadXmlDocDescriptions, read from messages.xml and keyed by the Type
        /// element instead of ModeID.
        /// </summary>
        private static Dictionary<string, string> loadXmlMessages()
        {
            Dictionary<string, string> res = new Dictionary<string, string>();

            //Создание экземпляра класса xml-документа
            XmlDocument iXmlDoc = new XmlDocument();
            //Загрузка файла с параметрами
            iXmlDoc.Load(Path.Combine(Application.StartupPath, "messages.xml"));

            foreach (XmlNode xmlnode in iXmlDoc.ChildNodes[1])
            {
                res[xmlnode["Type"].InnerText] = xmlnode["Description"].InnerText;
            }

            return res;
        }

        /// <summary>
        /// Looks up a message by type, with the same fallback text and the same construction
        /// precondition as getXmlDocDescription.
        /// </summary>
        public static string getXmlDoMessages(string docType)
        {
            string res;
            xmldocDoMessages.TryGetValue(docType, out res);
            if (res == null)
            {
                res = "нет описания";
            }
            return res;
        }



        /// <summary>
        /// Unlike LoadSettings, a file that exists but fails to parse throws here, and errorList is
        /// cleared only after the file has loaded.
        /// </summary>
        public void LoadConst()
        {
            if (!File.Exists(m_ConstFileName)) return;
            XmlDocument iXmlDoc = new XmlDocument();
            iXmlDoc.Load(m_ConstFileName);
            errorList.Clear();
            // The document element must be CHECKERROR. The loop runs only if at least one ERROR
            // child exists, and then every child of the root is read as a row, each needing all
            // six elements, with Usl1 and Usl2 as "True"/"False".
            if (iXmlDoc["CHECKERROR"] != null)
            {
                if (iXmlDoc["CHECKERROR"]["ERROR"] != null)
                {
                    foreach (XmlNode ChildNode in iXmlDoc["CHECKERROR"])
                    {
                        errorList.Add (new DocError
                            {
                                Usl1 = bool.Parse(ChildNode["Usl1"].InnerText),
                                Usl2 = bool.Parse(ChildNode["Usl2"].InnerText),
                                Str1 = ChildNode["Str1"].InnerText,
                                Str2 = ChildNode["Str2"].InnerText,
                                Type = ChildNode["Type"].InnerText,
                                Description = ChildNode["Description"].InnerText
                            }
                            );
                    }

                }
            }
        }

        /// <summary>
        /// Rewrites the whole file from errorList in its current order, as UTF-8; an empty list
        /// produces an empty CHECKERROR root, which LoadConst reads back as no rows.
        /// </summary>
        public void SaveConst()
        {
            using (XmlTextWriter writer = new System.Xml.XmlTextWriter(m_ConstFileName, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("CHECKERROR");
                foreach (DocError docError in errorList)
                {
                    writer.WriteStartElement("ERROR");
                    writer.WriteElementString("Description", docError.Description);
                    writer.WriteElementString("Str1", docError.Str1);
                    writer.WriteElementString("Str2", docError.Str2);
                    writer.WriteElementString("Type", docError.Type);
                    // bool.ToString gives "True" or "False", which LoadConst turns back into a
                    // bool with bool.Parse.
                    writer.WriteElementString("Usl1", docError.Usl1.ToString());
                    writer.WriteElementString("Usl2", docError.Usl2.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }




        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Сохранение параметров в xml-файл
        /// </summary>
        //-----------------------------------------------------------------------------------------------
        public void SaveSettings()
        {
            //Создание экземпляра класса xml-документа
            XmlDocument iXmlDoc = new XmlDocument();
            //Установка версии и кодировки файла
            XmlNode nDocRoot = iXmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            // Appending the declaration first puts the root at ChildNodes index 1, the position
            // the appends below and LoadSettings rely on.
            iXmlDoc.AppendChild(nDocRoot);

            // The FORMS values overwrite the settings before writing, so the static fields win
            // over whatever was last loaded for these three keys.
            m_alSettings["FORMAT"] = Config.FORMS.FORMAT;
            m_alSettings["LIC"] = Config.FORMS.LIC;
            m_alSettings["USER"] = Config.FORMS.USER;

            //создание корневого тэга
            nDocRoot = iXmlDoc.CreateElement("", "SETTINGS", "");
            iXmlDoc.AppendChild(nDocRoot);

            XmlNode nDocNode, nDocUser, nDocSetting, nDocScripts;
            //Загрузка параметров (все кроме параметров "пользователей")
            for (int i = 0; i < m_alSettings.Count; i++)
            {
                // Each key becomes an element name, so keys must be valid XML names; a null value
                // leaves the element empty, which reloads as an empty string.
                nDocNode = iXmlDoc.CreateElement("", m_alSettings.GetKey(i).ToString(), "");
                if (m_alSettings.GetByIndex(i) != null) nDocNode.InnerText = m_alSettings.GetByIndex(i).ToString();
                iXmlDoc.ChildNodes.Item(1).AppendChild(nDocNode);
            }
            //Загрузка параметров "пользователей"
            nDocUser = iXmlDoc.CreateElement("", "USERS", "");
            // Child elements are written in the order NAME, USERID, NOTACTIVE, INPATH, OUTPATH,
            // which are the names LoadSettings reads for each user.
            for (int i = 0; i < m_alUsers.Count; i++)
            {
                nDocNode = iXmlDoc.CreateElement("", "USER", "");
                nDocSetting = iXmlDoc.CreateElement("", "NAME", "");
                nDocSetting.InnerText = ((ed2user)m_alUsers[i]).m_sUserName;
                nDocNode.AppendChild(nDocSetting);
                nDocSetting = iXmlDoc.CreateElement("", "USERID", "");
                nDocSetting.InnerText = ((ed2user)m_alUsers[i]).m_sUserID;
                nDocNode.AppendChild(nDocSetting);
                nDocSetting = iXmlDoc.CreateElement("", "NOTACTIVE", "");
                nDocSetting.InnerText = ((ed2user)m_alUsers[i]).m_bIsActive.ToString();
                nDocNode.AppendChild(nDocSetting);
                nDocSetting = iXmlDoc.CreateElement("", "INPATH", "");
                nDocSetting.InnerText = ((ed2user)m_alUsers[i]).m_sInFolder;
                nDocNode.AppendChild(nDocSetting);
                nDocSetting = iXmlDoc.CreateElement("", "OUTPATH", "");
                nDocSetting.InnerText = ((ed2user)m_alUsers[i]).m_sOutFolder;
                nDocNode.AppendChild(nDocSetting);
                nDocUser.AppendChild(nDocNode);
            }
            // Written after the plain settings; LoadSettings skips the USERS and SCRIPTS_SVH names
            // when reading plain settings, so they do not become settings keys.
            iXmlDoc.ChildNodes.Item(1).AppendChild(nDocUser);

            //Загрузка параметров (Скрипты СВХ)
            nDocScripts = iXmlDoc.CreateElement("", "SCRIPTS_SVH", "");
            // Integer indexing on the OrderedDictionary returns entries in the constructor's
            // registration order, so the file always lists every registered script.
            for (int i = 0; i < m_aScriptsSVH.Count; i++)
            {
                nDocNode = iXmlDoc.CreateElement("", "SCRIPT", "");
                nDocSetting = iXmlDoc.CreateElement("", "NAME", "");
                nDocSetting.InnerText = ((ed2ScriptElement)m_aScriptsSVH[i]).m_sName;
                nDocNode.AppendChild(nDocSetting);
                nDocSetting = iXmlDoc.CreateElement("", "VAL", "");
                nDocSetting.InnerText = ((ed2ScriptElement)m_aScriptsSVH[i]).m_sIsActive.ToString();
                nDocNode.AppendChild(nDocSetting);
                nDocScripts.AppendChild(nDocNode);
            }
            iXmlDoc.ChildNodes.Item(1).AppendChild(nDocScripts);
            //Сохранение файла с параметрами
            iXmlDoc.Save(m_SettingFileName);
        }
        #endregion

        #region .    ЗАГРУЗКА / СОХРАНЕНИЕ В ФОРМУ   .

        //-----------------------------------------------------------------------------------------------
        //Перенос параметров из класса в форму настроек
        public void SetSetttingsToScriptForm(frmScript n_ifrmScrip)
        {
            // Columns are flag, display text and script code; SetSettingsToScriptClass reads
            // columns 0 and 2 back by these positions.
            n_ifrmScrip.dgvSVHScripts.Rows.Clear();
            for (int i = 0; i < m_aScriptsSVH.Count; i++)
            {
                n_ifrmScrip.dgvSVHScripts.Rows.Add(((ed2ScriptElement)m_aScriptsSVH[i]).m_sIsActive, ((ed2ScriptElement)m_aScriptsSVH[i]).m_sText, ((ed2ScriptElement)m_aScriptsSVH[i]).m_sName);
            }
            // ToString followed by bool.Parse accepts both the initial bool default and the
            // "True"/"False" string stored later.
            n_ifrmScrip.checkBoxValidateMessage.Checked = bool.Parse(m_alSettings["XSDVALIDATE"].ToString());
        }

        //Получение параметров из формы настроек в класс
        public void SetSettingsToScriptClass(frmScript n_ifrmScrip)
        {
            // Rows are matched to scripts by the code in column 2, not by row position; a null
            // cell in column 2 or 0 makes ToString throw.
            for (int i = 0; i < n_ifrmScrip.dgvSVHScripts.Rows.Count; i++)
            {
                if (m_aScriptsSVH[n_ifrmScrip.dgvSVHScripts[2, i].Value.ToString()] != null)
                {
                    ((ed2ScriptElement)m_aScriptsSVH[n_ifrmScrip.dgvSVHScripts[2, i].Value.ToString()]).m_sIsActive =
                        bool.Parse(n_ifrmScrip.dgvSVHScripts[0, i].Value.ToString());
                }

            }
            // Stored as the string "True" or "False", replacing the bool default.
            m_alSettings["XSDVALIDATE"] = n_ifrmScrip.checkBoxValidateMessage.Checked.ToString();
        }



        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Перенос параметров из класса в форму настроек
        /// </summary>
        //-----------------------------------------------------------------------------------------------
        public void SetSetttingsToForm(ref frmSettings n_iSettings)
        {
            // Text boxes and check boxes are filled first, then one grid row is appended for each
            // user.
            SetSettingsToControl(n_iSettings);
            int iiRow;
            // A single editor instance is shared by every folder cell; its button raises the
            // form's CellButtonGrid_Click handler.
            EditorTextBoxButton iEditorVirtualTextBoxButton = new EditorTextBoxButton(typeof(string));

            iEditorVirtualTextBoxButton.AttachEditorControl(n_iSettings.gridUsers.ScrollablePanel);
            iEditorVirtualTextBoxButton.GetEditorTextBoxTypedButton(n_iSettings.gridUsers).DialogOpen += new EventHandler(n_iSettings.CellButtonGrid_Click);
            for (int i = 0; i < m_alUsers.Count; i++)
            {
                //Загрузка из класса в таблицу
                iiRow = n_iSettings.gridUsers.Rows.Count;
                // Each user goes after the rows already in the grid; GetSetttingsFromForm reads
                // users from row 1 onward, so row 0 is not treated as a user.
                n_iSettings.gridUsers.Rows.Insert(iiRow);
                n_iSettings.gridUsers[iiRow, 0] = new SourceGrid2.Cells.Real.Cell(((ed2user)m_alUsers[i]).m_sUserName, typeof(string));
                n_iSettings.gridUsers[iiRow, 1] = new SourceGrid2.Cells.Real.Cell(((ed2user)m_alUsers[i]).m_sUserID, typeof(string));
                // The check box cell holds m_bIsActive, and GetSetttingsFromForm reads it back
                // with a direct (bool) cast.
                n_iSettings.gridUsers[iiRow, 2] = new SourceGrid2.Cells.Real.CheckBox(((ed2user)m_alUsers[i]).m_bIsActive);
                n_iSettings.gridUsers[iiRow, 3] = new SourceGrid2.Cells.Real.Cell(((ed2user)m_alUsers[i]).m_sInFolder, typeof(string));
                n_iSettings.gridUsers[iiRow, 4] = new SourceGrid2.Cells.Real.Cell(((ed2user)m_alUsers[i]).m_sOutFolder, typeof(string));
                // Only the two folder columns get the button editor; name and ID stay plain text
                // cells.
                n_iSettings.gridUsers[iiRow, 3].DataModel = iEditorVirtualTextBoxButton;
                n_iSettings.gridUsers[iiRow, 4].DataModel = iEditorVirtualTextBoxButton;
            }
        }


        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Перенос параметров из класса в элементы формы настроек
        /// </summary>
        //-----------------------------------------------------------------------------------------------
        private void SetSettingsToControl(Control n_iCtrlCollections)
        {
            // Walks the control tree: text boxes and check boxes are filled when their Name is a
            // settings key, and only group boxes are searched recursively, so controls inside
            // other containers are left untouched.
            string sName;
            for (int i = 0; i < n_iCtrlCollections.Controls.Count; i++)
            {
                sName = n_iCtrlCollections.Controls[i].Name;
                //Запись данных из коллекции в текстбоксы формы
                if (n_iCtrlCollections.Controls[i] is TextBox)
                {
                    if (m_alSettings.IndexOfKey(sName) >= 0) n_iCtrlCollections.Controls[i].Text = m_alSettings[sName].ToString();
                }
                    //Запись данных из коллекции в чекбоксы формы
                else if (n_iCtrlCollections.Controls[i] is CheckBox)
                {
                    // The stored value must read as "True" or "False" (any case), otherwise
                    // bool.Parse throws.
                    if (m_alSettings.IndexOfKey(sName) >= 0) ((CheckBox)n_iCtrlCollections.Controls[i]).Checked = bool.Parse(m_alSettings[sName].ToString());
                }
                    //Рекурсия для групповых элементов
                else if (n_iCtrlCollections.Controls[i] is GroupBox)
                {
                    SetSettingsToControl(n_iCtrlCollections.Controls[i]);
                }
            }
        }


        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Дополнительная процедура, дописывает вслучае необходимости слэш в путь
        /// </summary>
        //-----------------------------------------------------------------------------------------------
        private string IncludeTrBackslash(string iStr)
        {
            // Example: "  C:\in " is trimmed to "C:\in" and becomes "C:\in\"; "D:\out\" is
            // unchanged, and a blank string stays empty with no slash added.
            iStr = iStr.Trim();
            if (iStr.Length > 0 && iStr.Substring(iStr.Length - 1, 1) != "\\") iStr += "\\";
            return iStr;
        }


        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Перенос параметров из формы настроек в класс
        /// </summary>
        //-----------------------------------------------------------------------------------------------
        public void GetSetttingsFromForm(frmSettings n_iSettings)
        {
            // Copies the form's text and check box values into m_alSettings first, then rebuilds
            // the user list from the grid.
            SetSettingsToClass(n_iSettings);
            //Перенос параметров из таблицы в класс
            m_alUsers.Clear();
            // Starts at row 1. Every column of each row must have a value and column 2 must hold a
            // bool, otherwise ToString or the cast throws; folder paths are trimmed and given a
            // trailing backslash.
            for (int i = 1; i < n_iSettings.gridUsers.Rows.Count; i++)
            {
                m_alUsers.Add(new ed2user(n_iSettings.gridUsers[i, 0].Value.ToString(),
                            n_iSettings.gridUsers[i, 1].Value.ToString(),
                            (bool)n_iSettings.gridUsers[i, 2].Value,
                            IncludeTrBackslash(n_iSettings.gridUsers[i, 3].Value.ToString()),
                                        IncludeTrBackslash(n_iSettings.gridUsers[i, 4].Value.ToString())));

            }
        }

        //-----------------------------------------------------------------------------------------------
        /// <summary>
        /// Перенос параметров из элементов формы в коллекцию параметров
        /// </summary>
        //-----------------------------------------------------------------------------------------------
        private void SetSettingsToClass(Control n_iCtrlCollections)
        {
            // Mirrors SetSettingsToControl: only keys already in m_alSettings are updated, values
            // are stored as text or as "True"/"False", and recursion goes only into group boxes.
            string sName;
            for (int i = 0; i < n_iCtrlCollections.Controls.Count; i++)
            {
                sName = n_iCtrlCollections.Controls[i].Name;
                //Получение данных из текстбоксов формы в коллекцию

                if (n_iCtrlCollections.Controls[i] is TextBox)
                {
                    if (m_alSettings.IndexOfKey(sName) >= 0) m_alSettings[sName] = n_iCtrlCollections.Controls[i].Text;
                }

                //Получение данных из чекбоксов формы в коллекцию
                else if (n_iCtrlCollections.Controls[i] is CheckBox)
                {
                    if (m_alSettings.IndexOfKey(sName) >= 0) m_alSettings[sName] = ((CheckBox)n_iCtrlCollections.Controls[i]).Checked.ToString();
                }

                //Рекурсия для групповых элементов
                else if (n_iCtrlCollections.Controls[i] is GroupBox)
                {
                    SetSettingsToClass(n_iCtrlCollections.Controls[i]);
                }
            }
        }
        #endregion
    }
}
