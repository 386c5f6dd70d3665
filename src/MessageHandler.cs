/*
 * Polls each active user's inbox folder on a Windows Forms timer, loads each XML message there and
 * answers it according to its message type. For each message it records procedures and messages in
 * the database, moves incoming files into a per-user, per-procedure archive under the
 * application's Exchange folder, and fills reply templates that it copies to the user's outbox.
 * Timer_Tick sets the current user index and calls LoadUserMessages, whose switch on the message
 * type calls WriteMsgToBase, SendMessage and the Create* methods. These methods share one Message
 * object, whose fields are overwritten by the last loaded file or the last built reply, and they
 * share the current user index, which selects the outbox. After each folder pass, queued replies
 * are sent through the FindWaiteMessage callback, and most steps write a timestamped line to the
 * log file and to the on-screen error box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace lorreVik
{
    /// <summary>
    /// Keeps the state that its methods read from fields instead of taking as parameters: the
    /// shared Message, the current user index and a file-name counter. It can only be built from a
    /// settings object whose "txtSendInerval" entry parses as an integer.
    /// </summary>
    class MessageHandler
    {
        //Параметры для работы
        public Config m_sGSettings;          //Ссылка на глобальные настройки

        private TextBox m_txtErrList;           //Ссылка на поле вывода ошибок
        private String m_sAppPathLog;           //Полное наименование файла для вывода лог-файла
        private StreamWriter m_iLogFile;        //Файл для вывода всех ошибок и предупреждений

        /// <summary>
        /// Index into m_sGSettings.m_alUsers. Timer_Tick sets it before each LoadUserMessages call
        /// and FindWaiteMessage resets it from the Message. SendMessage reads it to choose the
        /// outbox folder, so a reply goes to whichever user was set last.
        /// </summary>
        private int m_iCurrentUser;             //Текущий пользователь
        /// <summary>
        /// The constructor sets only the Interval and the Tick handler. Nothing in this class
        /// starts the timer.
        /// </summary>
        public Timer m_Timer = new Timer();    //Таймер - задающий интервал выгрузки сообщений из папок

        /// <summary>
        /// Starts at 0 and is changed only by GetNewNumb. It is never reset, so file names built
        /// within the same second still differ by this number.
        /// </summary>
        private long m_sMessageCnt;               //номер для сообщения
        /// <summary>
        /// Counts timer ticks. The value is written zero-padded into the log at the start of each
        /// user's pass.
        /// </summary>
        private long m_iMSgCheckCount;          //Количество проверок на сообщения

        /// <summary>
        /// The Database instance passed to the constructor. It is used for every query, the grid
        /// refreshes and the queue of waiting replies.
        /// </summary>
        private Database database;
        public SortedList isCurrencyList = new SortedList();
        public float iflUSDCost;             //курс доллара
        public float iflEUROCost;              //курс евро

        /// <summary>
        /// The one Message instance that is reused for every file and reply. LoadEdMessageFromFile
        /// overwrites its fields, and WriteMsgToBase, SendMessage and CreateDo2 overwrite
        /// xmlFileName. The dispatch code reads these fields in between, so the order of calls
        /// decides which file a status update names.
        /// </summary>
        private Message message;

        //Конструктор
        public MessageHandler(ref Config n_sGSettings, String n_sLogFl, ref TextBox n_txtErrList, ref Database nclsDB)
        {
            m_sGSettings = n_sGSettings;
            // The Message gets the same settings reference that this handler keeps.
            message = new Message(ref m_sGSettings);

            m_txtErrList = n_txtErrList;
            m_sAppPathLog = n_sLogFl;

            // The interval setting is in seconds: for example "30" becomes 30000 ms. A value of 0
            // or less leaves the timer at its default Interval of 100 ms. A value that is not a
            // number makes Int32.Parse throw, so the constructor fails.
            if (Int32.Parse(m_sGSettings.m_alSettings["txtSendInerval"].ToString()) > 0)
                m_Timer.Interval = Int32.Parse(m_sGSettings.m_alSettings["txtSendInerval"].ToString()) * 1000;
            // A Windows Forms timer raises Tick on the UI thread, which is where WriteLog updates
            // the TextBox.
            m_Timer.Tick += new EventHandler(Timer_Tick);

            database = nclsDB;

            // Both counters start at zero, so the first file number is 1 and the first check is
            // logged as 000000001.
            m_sMessageCnt = m_iMSgCheckCount = 0;
            iflUSDCost = iflEUROCost = 0;
        }

        //Метод вызывает процедуру обработки сообщений для каждого пользователя
        public void Timer_Tick(Object sender, EventArgs e)
        {
            // Incremented once per tick before the user loop, so every user's pass in one tick is
            // logged under the same number.
            m_iMSgCheckCount++;

            //Проверяем входящие сообщения всех пользователей
            for (int i = 0; i < m_sGSettings.m_alUsers.Count; i++)
            {
                // Inactive users are skipped completely: their inbox is not read and no queued
                // replies are checked for them in this tick.
                if (((ed2user)m_sGSettings.m_alUsers[i]).m_bIsActive == true)
                {
                    // LoadUserMessages and SendMessage read this field instead of taking a user
                    // parameter, so it has to be set before the call.
                    m_iCurrentUser = i;

                    // The "000000000" format pads the count to nine digits; for example, 42 is
                    // logged as [000000042].
                    WriteLog("[" + m_iMSgCheckCount.ToString("000000000") + "]");

                    WriteLog("Загрузка сообщений для пользователя: [" + ((ed2user)m_sGSettings.m_alUsers[i]).m_sUserName + "]");
                    LoadUserMessages();
                }
            }
            // The procedure grid is refreshed once per tick, after all users have been processed,
            // even when no files were found.
            database.RefreshProcedureGrid(); //5.0.0
            try
            {
                // The message grid is refreshed only when a procedure is selected (currentProc is
                // not negative) and updateProcGrid is set. Any exception from this refresh is
                // caught and ignored, so the tick still ends normally.
                if ((database.currentProc >= 0) && (database.updateProcGrid == true))
                {
                    database.RefreshMessageGrid(database.currentProc);
                }
            }
            catch
            {
            }
        }

        //Метод увеличивает счетчик файлов генерируемых системой и возвращает его номер
        private String GetNewNumb()
        {
            // The counter is incremented before it is read, so the first call returns "1" and the
            // second returns "2". WriteMsgToBase and SendMessage share this counter, so their
            // numbers interleave.
            m_sMessageCnt++;
            return m_sMessageCnt.ToString();
        }

        //Проверка, что путь не выходит за пределы указанного каталога
        private static String InFolder(String nBase, String nPath)
        {
            // GetFullPath resolves ".." and relative parts, so the check compares real locations.
            // For example, base "C:\App\Exchange\" and path "C:\App\Exchange\..\Template\a.XML"
            // resolve to "C:\App\Template\a.XML", which fails the prefix test and throws.
            String baseDir = Path.GetFullPath(nBase);
            // The trailing separator keeps a sibling such as "C:\App\Exchange2\x" from passing as
            // if it were inside "C:\App\Exchange".
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())) baseDir += Path.DirectorySeparatorChar;
            // The prefix comparison is ordinal and ignores case, the same way Windows treats
            // paths.
            if (!Path.GetFullPath(nPath).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Путь вне каталога " + baseDir + ": " + nPath);
            // Returns the path exactly as it was given, not the resolved form, so callers keep
            // working with their own string.
            return nPath;
        }

        //Экранирование строкового значения для SQL-запроса
        private static String SqlText(String nStr)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal; for
            // example, ab'c becomes ab''c. Null is returned as null, and String.Format then writes
            // it as an empty string between the quotes.
            return (nStr == null) ? null : nStr.Replace("'", "''");
        }

        //Функция производит обработку входящих сообщений в указанную папку
        private void LoadUserMessages()
        {
            //Проверка наличия папки - Инбокс
            if (Directory.Exists(((ed2user)m_sGSettings.m_alUsers[m_iCurrentUser]).m_sInFolder) == false)
            {
                // This return comes before the CheckWaiteMessage call at the end of the method, so
                // queued replies are not sent during this pass when the inbox folder is missing.
                WriteLog("Действие отменено. Директория не существует: " + ((ed2user)m_sGSettings.m_alUsers[m_iCurrentUser]).m_sInFolder);
                return;
            }

            DirectoryInfo dir = new DirectoryInfo(((ed2user)m_sGSettings.m_alUsers[m_iCurrentUser]).m_sInFolder);

            // Matching ignores case on Windows, so ".xml" files are found as well. Files are
            // handled in the order GetFiles returns them.
            FileInfo[] info = dir.GetFiles("*.XML");

            string xmlFileName;

            // cnt counts every file, including files that fail to load, so the numbers in the log
            // follow the directory listing.
            int cnt = 0;
            foreach (FileInfo f in info)
            {
                cnt++;
                if (cnt == 1)
                {
                    WriteLog("Найдены новые сообщения: ");
                }
                // The folder and file name are joined directly, so m_sInFolder has to end with a
                // directory separator.
                xmlFileName = ((ed2user)m_sGSettings.m_alUsers[m_iCurrentUser]).m_sInFolder + f.Name;

                // A file that fails to load is skipped, and this method does not move or delete
                // it.
                if (message.LoadEdMessageFromFile(xmlFileName) == false)
                {
                    continue;
                }

                //Получали сообщения, записываем в лог
                String lastMsgType = String.Empty;
                // These values are declared again for each file. msgNumb stays 0 unless a lookup
                // or a Create* call sets it, and in that case 0 is passed to SendMessage and
                // WriteMsgToBase.
                String procType = String.Empty;
                int msgNumb = 0;

                // Boolean.Parse accepts only "True" or "False" in any case and throws for anything
                // else. Because of the && chain, ValidateMe runs only when validation is switched
                // on, and DO3 and TREB files go on to the switch even when they fail validation.
                if ((Boolean.Parse(m_sGSettings.m_alSettings["XSDVALIDATE"].ToString()) == true) &&
                   (message.ValidateMe() == false) && (message.messageType != "DO3") && (message.messageType != "TREB")) //5.7.48
                {
                    WriteLog(cnt + ". " + f.Name + " validation error {" + message.messageType + "; " + message.versionFormat + "; CUST:" + message.customsCode + "}");
                    // With a procedure ID, the error reply carries the main procedure's number
                    // found by GetMainID. Without one, the generic reply goes out with msgNumb 0.
                    // In both cases the file is then archived and the switch is skipped.
                    if (message.newProcedureId != "") //5.0.0
                    {
                        database.GetMainID(message.newProcedureId, ref msgNumb, ref procType);
                        SendMessage("CMN.00001P", msgNumb);
                    }
                    else
                    {
                        SendMessage("CMN.00001", msgNumb);
                    }
                    WriteMsgToBase(xmlFileName, msgNumb);
                    continue;
                }

                // Each case logs the file, finds or creates the procedure number in msgNumb,
                // archives the file and sends replies. Types that are not listed go to default and
                // are neither archived nor answered here.
                switch (message.messageType)
                {
                    //Процедура еще не создана, создаем процедуру, отправляем ЗПВП, потом отправляем ответное
                    case "ED.11001":
                        WriteLog(cnt + ". " + f.Name + " " + message.organizationName + " {" + message.messageType + "; " + message.versionFormat + "; CUST:" + message.customsCode + "}");
                        // CreateProcedure moves the file itself, so WriteMsgToBase is not called
                        // here. It returns the new procedure ID in msgNumb, and the status update
                        // below uses that ID.
                        CreateProcedure(xmlFileName, ref msgNumb);
                        database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_STATUS = 'Проц.открыта'  WHERE ID = " + msgNumb);//5.7.49
                        break;

                    case "CMN.13006":
                        WriteLog(cnt + ". " + f.Name + " " + message.organizationName + " {" + message.messageType + "; " + message.versionFormat + "; CUST:" + message.customsCode + "}");
                        // The procedure is found by the initial envelope ID instead of the
                        // procedure ID. lastMsgType is filled in but is not used in this case.
                        database.GetLastMessageID2(message.initialEnvelopeId, ref lastMsgType, ref msgNumb);
                        WriteMsgToBase(xmlFileName, msgNumb);
                        // Two acknowledgements are sent in this order, both with the number that
                        // was found.
                        SendMessage("CMN.00002", msgNumb);
                        SendMessage("CMN.00004", msgNumb);
                        break;

                    case "CMN.00004":
                        {
                            WriteLog(cnt + ". " + f.Name + " " + message.organizationName + " {" + message.messageType + "; " + message.versionFormat + "; CUST:" + message.customsCode + "}");
                            // lastMsgType receives the type of the last message sent in the procedure,
                            // and the inner switch reacts to that type.
                            database.GetLastMessageID(message.newProcedureId, message.initialEnvelopeId, ref lastMsgType, ref msgNumb);
                            // Only the last-sent types listed below cause the acknowledgement to
                            // be archived. For any other type the file is neither archived nor
                            // answered here.
                            switch (lastMsgType)
                            {
                                case "CMN.13010_CN": //5.14.6
                                case "CMN.13010":  //Пришел ответ с принятием ДО-1
                                    // The file is archived under the number from GetLastMessageID
                                    // before the script checks below replace msgNumb with the main
                                    // procedure's ID.
                                    WriteMsgToBase(xmlFileName, msgNumb);
                                    // The three script checks are separate ifs, so with several
                                    // scripts switched on the replies go out in the order
                                    // CMN.13035, CMN.13014, CMN.13042. Each check calls GetMainID
                                    // again. Format "5.14.2-3.3.21" skips this first check.
                                    if ((m_sGSettings.m_aScriptsSVH["SC_DOSMOTR"] as ed2ScriptElement).m_sIsActive == true && message.versionFormat != "5.14.2-3.3.21")//5.14.8
                                    {
                                        database.GetMainID(message.newProcedureId, ref msgNumb, ref procType); //5.0.0
                                        // The check needs a procedure that was found (ID above 0)
                                        // and whose type is "ДО-1"; otherwise no status is written
                                        // and no reply is sent.
                                        if ((msgNumb > 0) && (procType == "ДО-1"))
                                        {
                                            database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_STATUS = 'Уведомление о несоответствии'  WHERE ID = " + msgNumb);//5.7.49
                                            // The main file name is loaded into the Message before
                                            // SendMessage is called, so the value is in place when
                                            // the reply is prepared.
                                            database.GetMainDTXMLFNameAndDocId(msgNumb, ref message.mainXMLFileName); //5.15.16
                                            SendMessage("CMN.13035", msgNumb);
                                        }
                                    }
                                    if ((m_sGSettings.m_aScriptsSVH["SC_VIPUSK"] as ed2ScriptElement).m_sIsActive == true)
                                    {
                                        database.GetMainID(message.newProcedureId, ref msgNumb, ref procType); //5.0.0
                                        if ((msgNumb > 0) && (procType == "ДО-1"))
                                        {
                                            database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_STATUS = 'Уведомление о выпуске'  WHERE ID = " + msgNumb);//5.7.56
                                            database.GetMainDTXMLFNameAndDocId(msgNumb, ref message.mainXMLFileName); //5.15.16
                                            SendMessage("CMN.13014", msgNumb);
                                        }
                                    }

                                    if ((m_sGSettings.m_aScriptsSVH["SC_CLOSEPROC"] as ed2ScriptElement).m_sIsActive == true)
                                    {
                                        database.GetMainID(message.newProcedureId, ref msgNumb, ref procType); //5.0.0
                                        // This check does not test the procedure type, and it is
                                        // skipped for formats "5.17.0-3.4.4" and "5.16.0-3.4.2".
                                        if ((msgNumb > 0) && (message.versionFormat != "5.17.0-3.4.4" && message.versionFormat != "5.16.0-3.4.2"))
                                        {
                                            database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_STATUS = 'Закрытие процедуры'  WHERE ID = " + msgNumb);//5.8.18
                                            database.GetMainDTXMLFNameAndDocId(msgNumb, ref message.mainXMLFileName); //5.15.16
                                            SendMessage("CMN.13042", msgNumb);
                                        }
                                    }
                                    break;

                                case "CMN.13021_CN": //5.14.6
                                case "CMN.13021":  //Пришел ответ на уведомление КТС
                                case "CMN.13022":  //Пришел ответ на отказ КТС5.8.58
                                case "CMN.13014":  //Пришел ответ на ЗПН
                                case "CMN.13035":  //Пришел ответ на Уведомление о сделанном выборе
                                case "ED.110020":  //Пришел ответ на Уведомление о сделанном выборе5.8.58
                                case "CMN.13042":  //Пришел ответ на Закрытие5.8.58
                                case "ED.11002":   //Пришел ответ на Создание5.8.58
                                case "CMN.13040":  //Ответ на отказ отмены подачи декларации5.8.58
                                case "CMN.13037":
                                case "CMN.13038":
                                case "CMN.13039":  //Пришел ответ на Ответ на отказ изменения подачи сообщения5.8.58
                                case "CMN.13019":  //Пришел ответ на Отчет об отказе5.8.58
                                case "CMN.13013":  //Запрос ДО-35.8.58
                                case "CMN.130100": //5.14.6
                                case "ED.13004":
                                case "CMN.13024":
                                case "CMN.13025":
                                // An empty last type still leads to archiving, under whatever
                                // number the lookup left in msgNumb.
                                case "":
                                    WriteMsgToBase(xmlFileName, msgNumb);
                                    break;

                                default:
                                    break;
                            }
                            break;
                        }

                    case "CMN.13024":
                        WriteLog(cnt + ". " + f.Name + " " + message.organizationName + " {" + message.messageType + "; " + message.versionFormat + "; CUST:" + message.customsCode + "}");
                        // If the main procedure exists, its status is updated and the file is
                        // archived. Otherwise CreateOper inserts a new procedure and moves the
                        // file. In both cases the three replies carry the resulting number.
                        database.GetMainID(message.newProcedureId, ref msgNumb, ref procType);
                        if (msgNumb > 0)
                        {
                            database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_STATUS = 'Операция с товарами'  WHERE ID = " + msgNumb);//5.7.49
                            WriteMsgToBase(xmlFileName, msgNumb);
                        }
                        else
                        {
                            CreateOper(xmlFileName, ref msgNumb);
                        }
                        SendMessage("CMN.00002", msgNumb);
                        SendMessage("CMN.00004", msgNumb);
                        SendMessage("CMN.13025", msgNumb);
                        break;
                    //Пришел отказ на ДО-1
                    case "CMN.13009":
                        WriteLog(cnt + ". " + f.Name + " " + message.organizationName + " {" + message.messageType + "; " + message.versionFormat + "; CUST:" + message.customsCode + "}"); //5.4.20
                        // The main ID is looked up first because all three branches use msgNumb.
                        // Each branch archives the file before updating the status, so
                        // message.xmlFileName, which is written to PROC_CURR_DT, already holds the
                        // archive path.
                        database.GetMainID(message.newProcedureId, ref msgNumb, ref procType); //5.0.0
                        //Отказ на принятие ДО-1 44 скрипт
                        if ((m_sGSettings.m_aScriptsSVH["SC_OTKAZ"] as ed2ScriptElement).m_sIsActive == true)
                        {
                            //Если в процедуре есть что-то записываем в базу
                            WriteMsgToBase(xmlFileName, msgNumb);
                            //5.7.49 - добавлено отображение отказа в поле статус процедуры (по аналогии с отказом КТС, отказом ДО-2, отказом ДО-3
                            database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_CURR_DT = '" + SqlText(message.xmlFileName) + "', PROC_STATUS = 'Отказ ДО-1', PROC_TYPE = 'ДО-1', OWNERNAME = '" + SqlText(message.ownerName) + "'  WHERE ID = " + msgNumb);//6.0.15 - Владелец
                            // containerID is copied into documentID before SendMessage so that the
                            // value is in place when the refusal reply is prepared.
                            message.documentID = message.containerID;
                            SendMessage("CMN.13019", msgNumb);
                        }
                        //Если перехватило ошибку предупреждение и установлено, что ошибки должны блокировать ДО-1 - блокируем
                        /////5.6.37 - добавлено, для ругательства системы, если в заполненных ошибках заявителя при обратной загрузке, нажали кнопку Отказ. 
                        //////То есть, происходит выгрузка отказа Идти Перегрузка ФЛК - Загрузка сообщения CMN.13009=>(ТамК) DO1error
                        else if (((m_sGSettings.m_aScriptsSVH["SC_OTKAZUSL"] as ed2ScriptElement).m_sIsActive == true) && (message.IsFindBugInDo("DO1", xmlFileName) == true))
                        {
                            WriteMsgToBase(xmlFileName, msgNumb);
                            //5.7.49 - добавлено отображение отказа в поле статус процедуры (по аналогии с отказом КТС, отказом ДО-2, отказом ДО-3
                            database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_CURR_DT = '" + SqlText(message.xmlFileName) + "', PROC_STATUS = 'Отказ ДО-1', PROC_TYPE = 'ДО-1', OWNERNAME = '" + SqlText(message.ownerName) + "'  WHERE ID = " + msgNumb);//6.0.15 - Владелец
                            message.documentID = message.containerID;
                            SendMessage("CMN.13019", msgNumb);
                            // The error list is cleared after the refusal is sent, so the next
                            // file starts with an empty list.
                            message.errorList = "";
                        }
                        //Ошибок нет или есть только предупреждения и ошибки предупреждения не блокируют ДО-1
                        else
                        {
                            // If no main procedure was found (msgNumb is 0), this branch archives
                            // nothing and sends nothing.
                            if (msgNumb > 0)
                            {
                                WriteMsgToBase(xmlFileName, msgNumb);
                                //5.9.4 - добавлено отображение отказа в поле статус процедуры (по аналогии с отказом КТС, отказом ДО-2, отказом ДО-3
                                database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_CURR_DT = '" + SqlText(message.xmlFileName) + "', PROC_STATUS = 'Отчетность ДО-1 предоставлена', PROC_TYPE = 'ДО-1', OWNERNAME= '" + SqlText(message.ownerName) + "'  WHERE ID = " + msgNumb);//6.0.15 - Владелец
                                message.documentID = message.containerID;
                                // Only the acknowledgement is sent now. The acceptance is queued
                                // with UpdateProc_WriteWaiteMsg and sent by the CheckWaiteMessage
                                // pass at the end of this method.
                                SendMessage("CMN.00004", msgNumb);
                                //Выгружаем первый ответ по прохождении  ДО-1
                                if (message.versionFormat != "5.14.2-3.3.21")//5.14.8
                                {
                                    // Formats other than "5.14.2-3.3.21" queue the "_CN" variant,
                                    // while that format queues the plain CMN.13010.
                                    database.UpdateProc_WriteWaiteMsg(msgNumb, 1, "CMN.13010_CN", Const.EMUL.MAX_STEP, message.envelopeID, message.documentID, m_iCurrentUser, message.ownerName, "1");//6.0.16
                                }
                                else
                                {
                                    database.UpdateProc_WriteWaiteMsg(msgNumb, 1, "CMN.13010", Const.EMUL.MAX_STEP, message.envelopeID, message.documentID, m_iCurrentUser, message.ownerName, "1");//6.0.16
                                }
                            }
                        }
                        break;
                    //Отказ ДО-2
                    case "CMN.13011":
                        WriteLog(cnt + ". " + f.Name + " " + message.organizationName + " {" + message.messageType + "; " + message.versionFormat + "; CUST:" + message.customsCode + "}"); //5.4.20
                        if (message.versionFormat == "5.14.2-3.3.21")//5.14.8 - если ДО-2/3 выгружалась не через основную процедуру, ее следует создать
                        {
                            // CreateDo2 inserts a new procedure, moves the file into its archive
                            // folder and deletes the inbox copy.
                            CreateDo2(xmlFileName, ref msgNumb);
                            // The local path is switched because the inbox file no longer exists.
                            // IsFindBugInDo below reads this path, and every WriteMsgToBase in
                            // this case skips this format so the file is not copied and deleted a
                            // second time.
                            xmlFileName = message.xmlFileName; //файл уже перенесен в архив процедуры
                            SendMessage("CMN.00002_np", msgNumb);
                            SendMessage("CMN.00004_np", msgNumb);
                        }
                        else
                        {
                            // Other formats attach to the existing main procedure.
                            database.GetMainID(message.newProcedureId, ref msgNumb, ref procType); //5.0.0
                        }
                        if ((m_sGSettings.m_aScriptsSVH["SC_OTKAZ_DO2"] as ed2ScriptElement).m_sIsActive == true)
                        {
                            // An empty procedure ID means an unfilled procedure: the status is
                            // updated and the "_np" refusal is sent.
                            if (message.newProcedureId != "") //5.0.25
                            {
                                if (message.versionFormat != "5.14.2-3.3.21") //файл уже сохранен в CreateDo2
                                    WriteMsgToBase(xmlFileName, msgNumb);
                                //5.7.49 - добавлено отображение отказа в поле статус процедуры (по аналогии с отказом КТС, отказом ДО-2, отказом ДО-3
                                database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_CURR_DT = '" + SqlText(message.xmlFileName) + "', PROC_STATUS = 'Отказ ДО-2', PROC_TYPE = 'ДО-2', OWNERNAME = '" + SqlText(message.ownerName) + "'  WHERE ID = " + msgNumb);//6.0.15 - Владелец
                                message.documentID = message.containerID;
                                SendMessage("CMN.13019", msgNumb);
                            }
                            else//5.6.38 - начало - используетянезаполненная процедура - ошибка
                            {
                                if (message.versionFormat != "5.14.2-3.3.21") //файл уже сохранен в CreateDo2
                                    WriteMsgToBase(xmlFileName, msgNumb);
                                //5.7.49 - добавлено отображение отказа в поле статус процедуры (по аналогии с отказом КТС, отказом ДО-2, отказом ДО-3
                                database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_STATUS = 'Отказ ДО-2', PROC_TYPE = 'ДО-2', OWNERNAME= '" + SqlText(message.ownerName) + "'  WHERE ID = " + msgNumb);//6.0.15 - Владелец
                                // Unlike the branch above, this update leaves PROC_CURR_DT
                                // unchanged and sends the "_np" refusal.
                                SendMessage("CMN.13019_np", msgNumb);
                            }//5.6.38 - конец - используетянезаполненная процедура - ошибка
                        }
                        //Если перехватило ошибку предупреждение и установлено, что ошибки должны блокировать ДО-1 - блокируем
                        /////5.6.37 - добавлено, для ругательства системы, если в заполненных ошибках заявителя при обратной загрузке, нажали кнопку Отказ. 
                        //////То есть, происходит выгрузка отказа Идти Перегрузка ФЛК - Загрузка сообщения CMN.13011=>(ТамК) DO2error
                        else if (((m_sGSettings.m_aScriptsSVH["SC_OTKAZUSL"] as ed2ScriptElement).m_sIsActive == true) && (message.IsFindBugInDo("DO2", xmlFileName) == true))
                        {
                            // This branch mirrors the ДО-1 error path: the file is archived, the
                            // status is updated, the refusal is sent and the error list is cleared
                            // afterwards.
                            if (message.versionFormat != "5.14.2-3.3.21") //файл уже сохранен в CreateDo2
                                WriteMsgToBase(xmlFileName, msgNumb);
                            //5.7.49 - добавлено отображение отказа в поле статус процедуры (по аналогии с отказом КТС, отказом ДО-2, отказом ДО-3
                            database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_CURR_DT = '" + SqlText(message.xmlFileName) + "', PROC_STATUS = 'Отказ ДО-2', PROC_TYPE = 'ДО-2', OWNERNAME = '" + SqlText(message.ownerName) + "'  WHERE ID = " + msgNumb);//6.0.15 - Владелец
                            message.documentID = message.containerID;
                            SendMessage("CMN.13019", msgNumb);
                            message.errorList = "";
                        }
                        else
                        {
                            //Ошибок нет или есть только предупреждения и ошибки предупреждения не блокируют ДО-2
                            if (message.versionFormat != "5.14.2-3.3.21")//5.14.8
                            {
                                // Only non-"5.14.2-3.3.21" formats archive the file and set the
                                // status here. That format only queues CMN.130100, because
                                // CreateDo2 already stored the file. The last argument "2" is
                                // passed with the queued reply, just as "1" and "3" are in the
                                // ДО-1 and ДО-3 cases.
                                WriteMsgToBase(xmlFileName, msgNumb);
                                //5.9.4 - добавлено отображение отказа в поле статус процедуры (по аналогии с отказом КТС, отказом ДО-2, отказом ДО-3   
                                database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_CURR_DT = '" + SqlText(message.xmlFileName) + "', PROC_STATUS = 'Отчетность ДО-2 предоставлена', PROC_TYPE = 'ДО-2', OWNERNAME= '" + SqlText(message.ownerName) + "'  WHERE ID = " + msgNumb);//6.0.15 - Владелец
                                message.documentID = message.containerID;
                                SendMessage("CMN.00004", msgNumb);
                                database.UpdateProc_WriteWaiteMsg(msgNumb, 1, "CMN.13010", Const.EMUL.MAX_STEP, message.envelopeID, message.documentID, m_iCurrentUser, message.ownerName, "2");//6.0.16
                            }
                            else
                            {
                                database.UpdateProc_WriteWaiteMsg(msgNumb, 1, "CMN.130100", Const.EMUL.MAX_STEP, message.envelopeID, message.documentID, m_iCurrentUser, message.ownerName, "2");//6.0.16
                            }
                        }
                        break;
                    //Отказ ДО-3
                    case "CMN.13012":
                        WriteLog(cnt + ". " + f.Name + " " + message.organizationName + " {" + message.messageType + "; " + message.versionFormat + "; CUST:" + message.customsCode + "}"); //5.4.20
                        if (message.versionFormat == "5.14.2-3.3.21")//5.14.8
                        {
                            // For this format the procedure is found by the initial envelope ID
                            // and the file is archived at once, which is why the later
                            // WriteMsgToBase calls in this case skip the format.
                            database.GetLastMessageID2(message.initialEnvelopeId, ref lastMsgType, ref msgNumb);
                            WriteMsgToBase(xmlFileName, msgNumb);
                            SendMessage("CMN.00002_np", msgNumb);
                            SendMessage("CMN.00004_np", msgNumb);
                        }
                        else
                        {
                            database.GetMainID(message.newProcedureId, ref msgNumb, ref procType); //5.0.0
                        }
                        // Unlike the ДО-2 case, there is no SC_OTKAZUSL branch here. When this
                        // script is off, the reporting path below is taken directly.
                        if ((m_sGSettings.m_aScriptsSVH["SC_OTKAZ_DO3"] as ed2ScriptElement).m_sIsActive == true)
                        {
                            // An empty ID and a null ID both count as missing here.
                            if (((message.newProcedureId != "") && (message.newProcedureId != null))) //5.0.25
                            {
                                if (message.versionFormat != "5.14.2-3.3.21") //файл уже сохранен выше
                                    WriteMsgToBase(xmlFileName, msgNumb);
                                database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_CURR_DT = '" + SqlText(message.xmlFileName) + "', PROC_STATUS = 'Отказ ДО-3', PROC_TYPE = 'ДО-3', OWNERNAME = '" + SqlText(message.ownerName) + "'  WHERE ID = " + msgNumb);//6.0.15 - Владелец
                                message.documentID = message.containerID;
                                SendMessage("CMN.13019", msgNumb);
                            }
                            else//5.6.38 - начало - используетянезаполненная процедура - ошибка
                            {
                                if (message.versionFormat != "5.14.2-3.3.21") //файл уже сохранен выше
                                    WriteMsgToBase(xmlFileName, msgNumb);
                                // Without a procedure ID, only the file field and the status are
                                // updated; the owner and the type stay as they were.
                                database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_CURR_DT = '" + SqlText(message.xmlFileName) + "', PROC_STATUS = 'Отказ ДО-3'  WHERE ID = " + msgNumb);
                                message.documentID = message.containerID;
                                SendMessage("CMN.13019_np", msgNumb);
                            }//5.6.38 - конец - используетянезаполненная процедура - ошибка
                        }
                        else
                        {
                            //Ошибок нет или есть только предупреждения и ошибки предупреждения не блокируют ДО-3
                            if ((message.newProcedureId != "") && (message.newProcedureId != null))
                            {
                                if (message.versionFormat != "5.14.2-3.3.21") //файл уже сохранен выше
                                    WriteMsgToBase(xmlFileName, msgNumb);
                                //5.9.4 - добавлено отображение отказа в поле статус процедуры (по аналогии с отказом КТС, отказом ДО-2, отказом ДО-3   
                                database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_CURR_DT = '" + SqlText(message.xmlFileName) + "', PROC_STATUS = 'Отчетность ДО-3 предоставлена', OWNERNAME= '" + SqlText(message.ownerName) + "'  WHERE ID = " + msgNumb);//6.0.15 - Владелец
                                message.documentID = message.containerID;
                                SendMessage("CMN.00004", msgNumb);
                                //5.5.42 - 5.22.0
                                database.UpdateProc_WriteWaiteMsg(msgNumb, 1, "CMN.13010", Const.EMUL.MAX_STEP, message.envelopeID, message.documentID, m_iCurrentUser, message.ownerName, "3");//6.0.16
                            }
                            else
                            {
                                if (message.versionFormat != "5.14.2-3.3.21") //файл уже сохранен выше
                                    WriteMsgToBase(xmlFileName, msgNumb);
                                // The missing-ID path sends no acknowledgement now. It queues the
                                // "_DO3" variant with an empty owner name.
                                database.UpdateProc_WriteWaiteMsg(msgNumb, 1, "CMN.13010_DO3", Const.EMUL.MAX_STEP, message.envelopeID, message.documentID, m_iCurrentUser, "", "3");//6.0.16 - Назначена пустая строка
                            }
                        }
                        break;
                    //Отмена подачи
                    case "CMN.13036":
                    case "CMN.13037":
                    case "CMN.13038":
                        WriteLog(cnt + ". " + f.Name + " " + message.organizationName + " {" + message.messageType + "; " + message.versionFormat + "; CUST:" + message.customsCode + "}");
                        // An unknown procedure (msgNumb 0) gets nothing: the file is not archived
                        // and no reply is sent.
                        database.GetMainID(message.newProcedureId, ref msgNumb, ref procType);
                        if (msgNumb > 0)
                        {
                            // This status is replaced by the refusal status below when
                            // SC_OTKAZ_OTMENA is on. In either case CMN.00004 goes out first,
                            // followed by CMN.13040 or CMN.13039.
                            database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_STATUS = 'Отмена подачи'  WHERE ID = " + msgNumb);
                            WriteMsgToBase(xmlFileName, msgNumb);
                            message.documentID = message.containerID;
                            SendMessage("CMN.00004", msgNumb);
                            if ((m_sGSettings.m_aScriptsSVH["SC_OTKAZ_OTMENA"] as ed2ScriptElement).m_sIsActive == true)
                            {
                                database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_STATUS = 'Отказ отмены'  WHERE ID = " + msgNumb);
                                SendMessage("CMN.13040", msgNumb);
                            }
                            else
                            {
                                SendMessage("CMN.13039", msgNumb);
                            }
                        }
                        break;
                    //Письмо владельца СВХ
                    case "CMN.13023":
                        WriteLog(cnt + ". " + f.Name + " " + message.organizationName + " {" + message.messageType + "; " + message.versionFormat + "; CUST:" + message.customsCode + "}");
                        // Follows the same pattern as the cancellation case, with SC_OTKAZ_PISMO
                        // choosing between CMN.13022 and CMN.13021.
                        database.GetMainID(message.newProcedureId, ref msgNumb, ref procType);
                        if (msgNumb > 0)
                        {
                            database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_STATUS = 'Письмо владельца СВХ'  WHERE ID = " + msgNumb);
                            WriteMsgToBase(xmlFileName, msgNumb);
                            message.documentID = message.containerID;
                            SendMessage("CMN.00004", msgNumb);
                            if ((m_sGSettings.m_aScriptsSVH["SC_OTKAZ_PISMO"] as ed2ScriptElement).m_sIsActive == true)
                            {
                                database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_STATUS = 'Отказ письмо'  WHERE ID = " + msgNumb);
                                SendMessage("CMN.13022", msgNumb);
                            }
                            else
                            {
                                SendMessage("CMN.13021", msgNumb);
                            }
                        }
                        break;
                    //Пришел отказ на уведомление КТС
                    case "CMN.13020":
                        WriteLog(cnt + ". " + f.Name + " " + message.organizationName + " {" + message.messageType + "; " + message.versionFormat + "; CUST:" + message.customsCode + "}"); //5.4.20
                        database.GetMainID(message.newProcedureId, ref msgNumb, ref procType);
                        // This update runs before the msgNumb check, so it is also issued when no
                        // procedure was found, with ID 0.
                        database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_STATUS = 'Ком.акт'  WHERE ID = " + msgNumb);//5.7.49
                        //Отказ на прием уведомления 3.20 скрипт
                        if (msgNumb > 0)
                        {
                            WriteMsgToBase(xmlFileName, msgNumb);
                            // Read after WriteMsgToBase, so it holds the archive path. The inbox
                            // copy has already been deleted, so checkNodeExist has to read the
                            // archived file.
                            string nStr = message.xmlFileName;
                            message.documentID = message.containerID;
                            SendMessage("CMN.00004", msgNumb);
                            // With SC_OTKAZ_ACT on, the refusal is sent at once. Otherwise the
                            // answer is queued: as CMN.13021_CN when the archived file has an
                            // ExtraGoods node, and as CMN.13021 when it does not.
                            if ((m_sGSettings.m_aScriptsSVH["SC_OTKAZ_ACT"] as ed2ScriptElement).m_sIsActive == true)
                            {
                                //5.7.49 - добавлено отображение отказа в поле статус процедуры (по аналогии с отказом КТС, отказом ДО-2, отказом ДО-3
                                database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_STATUS = 'Отказ ком.акта'  WHERE ID = " + msgNumb);
                                SendMessage("CMN.13022", msgNumb);//5.6.27
                            }
                            else if (message.checkNodeExist("ExtraGoods", nStr) == true)//5.8.66
                                //Требуются 2 ответа для дальнейшей успешной работы процедуры:  CMN.13021_CN - нужен для формирвоания XML с доп. товарами и CMN.13021 - для дальнейшей работы
                                database.UpdateProc_WriteWaiteMsg(msgNumb, 1, "CMN.13021_CN", Const.EMUL.MAX_STEP, message.envelopeID, message.documentID, m_iCurrentUser, "", "1"); //5.0.25
                            else //5.5.72
                                database.UpdateProc_WriteWaiteMsg(msgNumb, 1, "CMN.13021", Const.EMUL.MAX_STEP, message.envelopeID, message.documentID, m_iCurrentUser, "", "1"); //5.8.58//67
                        }
                        break;
                    //Пришел ДО-3
                    case "DO3":
                        WriteLog(cnt + ". " + f.Name + " " + message.organizationName + " {" + message.messageType + "; " + message.versionFormat + "; CUST:" + message.customsCode + "}");
                        // CreateDo3 and CreateTreb insert a procedure row and move the file, but
                        // they add no ED_MESSAGES row for the incoming file. A single reply
                        // follows.
                        CreateDo3(xmlFileName, ref msgNumb);
                        SendMessage("CMN.13013", msgNumb);
                        break;
                    //Пришел Т-Р
                    case "TREB":
                        WriteLog(cnt + ". " + f.Name + " " + message.organizationName + " {" + message.messageType + "; " + message.versionFormat + "; CUST:" + message.customsCode + "}");
                        CreateTreb(xmlFileName, ref msgNumb);
                        SendMessage("ED.13004", msgNumb);//5.7.56
                        break;
                    default:
                        break;
                }
            }
            // cnt is 0 only when the folder had no *.XML files at all, because files that fail to
            // load are still counted.
            if (cnt == 0)
            {
                WriteLog("Нет сообщений для обработки.\r\n");
            }
            // Runs after every folder pass, even an empty one. It passes FindWaiteMessage as the
            // callback and the shared Message by reference.
            database.CheckWaiteMessage(FindWaiteMessage, ref message);
        }

        //Метод очищает все папки входящие и исходящие папки пользователей
        public void ClearXMLinUserFolders()
        {
            try
            {
                string nStr;
                // Only the inbox folders of active users are emptied; the outbox folders are not
                // touched.
                for (int i = 0; i < m_sGSettings.m_alUsers.Count; i++)
                {
                    if (((ed2user)m_sGSettings.m_alUsers[i]).m_bIsActive == true)
                    {

                        DirectoryInfo dir = new DirectoryInfo(((ed2user)m_sGSettings.m_alUsers[i]).m_sInFolder);
                        FileInfo[] info = dir.GetFiles("*.XML");

                        foreach (FileInfo f in info)
                        {
                            // The path is joined directly, so the inbox setting has to end with a
                            // separator.
                            nStr = ((ed2user)m_sGSettings.m_alUsers[i]).m_sInFolder + f.Name;
                            File.Delete(nStr);
                        }
                    }
                }
            }
            catch
            {
                // The first exception, such as a missing folder or a locked file, ends the whole
                // loop. The remaining files and users are left as they are, and a single message
                // box reports the error.
                MessageBox.Show("Ошибка удаления файлов из входящих и исходящих кталогов", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        //Поиск неотработанного сообщения
        private void FindWaiteMessage(String msgType, int msgNumb, int currUser)
        {
            // The user index is taken from message.currentUser, so SendMessage copies the reply
            // into the outbox of the user stored in the Message.
            m_iCurrentUser = message.currentUser;

            switch (msgType)
            {
                case "CMN.13010_CN": //5.14.6
                case "CMN.13010":  //Пришел ответ с принятием ДО-1
                    // A queued acceptance is dropped without sending if the procedure has any
                    // recorded cancellation message; for example, counts of 0, 0 and 1 cause the
                    // return. If all three counts are 0, the status is set and the reply is sent.
                    if (!((database.GetMsgTypeCount(msgNumb, "CMN.13036") <= 0)
                        && (database.GetMsgTypeCount(msgNumb, "CMN.13037") <= 0)
                        && (database.GetMsgTypeCount(msgNumb, "CMN.13038") <= 0)
                        ))
                        return;
                    database.ExecuteUpdateQuery("UPDATE ED_PROCEDURES SET PROC_STATUS = 'Отчет зарегистрирован'  WHERE ID = " + msgNumb);
                    break;

                default:
                    break;

            }

            // Every other queued type is sent exactly as it was queued.
            SendMessage(msgType, msgNumb);
        }

        //Запись файла xml в базу данных для хранения его информации, которую можно будет подгружать в окно просмотра каждого сообщения
        private void WriteMsgToBase(String iXMLfName, int niMsgNumb)
        {
            string sqlQuery, fNameTo, rndID;

            // The archive folder is Exchange\<user name without ':' and '/'>\<procedure ID>\.
            // InFolder throws if the path leaves Exchange, and in that case nothing has been
            // copied yet.
            String nDir = InFolder(Application.StartupPath + "\\Exchange\\", Application.StartupPath + "\\Exchange\\"
                + message.userName.Replace(":", "").Replace("/", "") + "\\"
                + message.newProcedureId + "\\");
            if (Directory.Exists(nDir) == false) Directory.CreateDirectory(nDir);

            // The name is built from a timestamp in "yyyy-MM-dd HH-mm-ss" format, the shared
            // counter and a new GUID, so names stay distinct within the same second.
            rndID = String.Format("{0}-{1}-{2}.xml", DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"), GetNewNumb(), (Guid.NewGuid().ToString()));
            fNameTo = InFolder(Application.StartupPath + "\\Exchange\\", Application.StartupPath + "\\Exchange\\"
                + message.userName.Replace(":", "").Replace("/", "") + "\\"
                + message.newProcedureId + "\\" + rndID);

            // File.Copy does not overwrite, but the generated name is new each time.
            File.Copy(iXMLfName, fNameTo);

            // Direction "1" marks the row as incoming, and it stores the incoming envelopeID
            // together with the archive path.
            sqlQuery = String.Format("INSERT INTO  ED_MESSAGES (MSG_NUMB, MSG_PROCEDUREID, MSG_EVELOPEID, " +
                                    " MSG_INTIME, MSG_TYPE,  MSG_TOCUSTDIRECTION, " +
                                    " MSG_FILENAME) values ('{0}', '{1}', '{2}', " +
                                    " '{3}', '{4}', '{5}', " +
                                    " '{6}'); ",
                                    niMsgNumb, SqlText(message.newProcedureId), SqlText(message.envelopeID),
                                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), SqlText(message.messageType),
                                    "1", SqlText(fNameTo)); //1 - входящее, 0 -исходящее

            //Записываем входящее сообщение в базу
            database.ExecuteInsertQuery(sqlQuery);
            // Status updates that run later in the same case read this archive path.
            message.xmlFileName = fNameTo;
            WriteLog(rndID + " " + message.organizationName + " {" + message.messageType + "}; " + message.versionFormat + "; CUST:" + message.customsCode + "}");
            // The inbox file is deleted last, so if the copy or the insert throws, the file stays
            // in the inbox.
            File.Delete(iXMLfName);
        }

        //Отправка сообщения
        private void SendMessage(String iMsgType, int niMsgNumb)
        {
            String fNameFrom, fNameTempl, fName, strQry, fFolder;

            //Путь к шаблонному файлу и путь к формируемому файлу
            fNameTempl = InFolder(Application.StartupPath + "\\Template\\", Application.StartupPath + "\\Template\\" + message.versionFormat  + "\\" + iMsgType + ".XML");
            // "-00" is followed by the counter, so counter 7 gives "-007.XML" and counter 12 gives
            // "-0012.XML". The width therefore grows with the counter.
            fName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + "-00" + GetNewNumb() + ".XML";
            fNameFrom = InFolder(Application.StartupPath + "\\Exchange\\", Application.StartupPath + "\\Exchange\\"
                + message.userName.Replace(":", "").Replace("/", "") + "\\"
                + message.newProcedureId + "\\" + fName);

            fFolder = InFolder(Application.StartupPath + "\\Exchange\\", Application.StartupPath + "\\Exchange\\"
                + message.userName.Replace(":", "").Replace("/", "") + "\\"
                + message.newProcedureId + "\\");
            // The folder is created if needed because the reply is written into the procedure's
            // archive folder before it is copied out.
            if (Directory.Exists(fFolder) == false) { Directory.CreateDirectory(fFolder); };
            // The filled reply is saved in the archive folder first. That saved file is what gets
            // copied to the outbox and recorded in the database.
            message.XMLPrepareHeaderBodyAndSave(fNameTempl, fNameFrom, iMsgType, niMsgNumb);

            // The outbox is taken from m_iCurrentUser, and the folder name and file name are
            // joined directly, so m_sOutFolder has to end with a separator.
            File.Copy(fNameFrom, ((ed2user)m_sGSettings.m_alUsers[m_iCurrentUser]).m_sOutFolder + fName);

            // Direction "0" marks the row as outgoing, and it stores newEnvelopeID rather than the
            // incoming envelopeID.
            strQry = String.Format("INSERT INTO  ED_MESSAGES (MSG_NUMB, MSG_PROCEDUREID, MSG_EVELOPEID, " +
                                " MSG_INTIME, MSG_TYPE,  MSG_TOCUSTDIRECTION, " +
                                " MSG_FILENAME) values ('{0}', '{1}', '{2}', " +
                                " '{3}', '{4}', '{5}', " +
                                " '{6}'); ",
                                niMsgNumb, SqlText(message.newProcedureId), SqlText(message.newEnvelopeID),
                                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                SqlText(iMsgType), "0", SqlText(fNameFrom)); //1 - входящее, 0 -исходящее

            // After a send, message.xmlFileName points to the reply, so any status update later in
            // the same case writes that path.
            message.xmlFileName = fNameFrom;

            database.ExecuteInsertQuery(strQry);

            WriteLog(fName + " " + message.organizationName + " {" + iMsgType + "}; " + message.versionFormat + "; CUST:" + message.customsCode + "}");
        }

        //Создание процедуры и запись ее в базу
        private void CreateProcedure(String iXMLfName, ref int iMsgNumb)
        {
            // The status and type columns are fixed text. Both time columns get the current time
            // in the same format.
            String strQuery = String.Format("INSERT INTO  ED_PROCEDURES (PROC_EVELOPEID, PROC_PROCEDUREID, PROC_CUSTCODE, " +
                " PROC_USERNAME, PROC_USERID,  PROC_ORG,   PROC_EDVERSION, " +
                " PROC_STARTTIME,                               PROC_LMSGTIME, PROC_STATUS, PROC_TYPE) " +
                "values ('{0}', '{1}', '{2}', " +
                "'{3}', '{4}', '{5}', '{6}', " +
                "'{7}', '{8}', 'Открытие процедуры', '-'); ", SqlText(message.envelopeID), SqlText(message.newProcedureId), SqlText(message.customsCode),
                    SqlText(message.userName), SqlText(message.userID), SqlText(message.organizationName), SqlText(message.versionFormat),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            // The value returned by the insert is used as the procedure ID and as MSG_NUMB for
            // this procedure's messages and replies.
            int idProc = database.ExecuteInsertQuery(strQuery);
            // The fixed "-001.XML" suffix means two such files for the same user and procedure
            // within one second would get the same name, and File.Copy throws because it does not
            // overwrite.
            string fNameTo = CopyXMLFile(message.userName, message.newProcedureId, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "-001.XML", iXMLfName);

            String sqlQuery = String.Format("INSERT INTO  ED_MESSAGES (MSG_NUMB, MSG_PROCEDUREID, MSG_EVELOPEID, " +
                                   " MSG_INTIME, MSG_TYPE,  MSG_TOCUSTDIRECTION, " +
                                   " MSG_FILENAME) values ('{0}', '{1}', '{2}', " +
                                   " '{3}', '{4}', '{5}', " +
                                   " '{6}'); ",
                                   idProc, SqlText(message.newProcedureId), SqlText(message.envelopeID),
                                   DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), SqlText(message.messageType),
                                   "1", SqlText(fNameTo)); //1 - входящее, 0 -исходящее

            database.ExecuteInsertQuery(sqlQuery);

            // Выгружаем уведомление о поступлении запроса на проведение ТО/ТП
            SendMessage("CMN.00002_np", idProc);
            SendMessage("ED.11002", idProc);//5.7.49
            // iMsgNumb is set last, so if an earlier step throws, the caller's value is left
            // unchanged.
            iMsgNumb = idProc;
        }

        //Создание процедуры и запись ее в базу 5.14.8
        private void CreateDo2(String iXMLfName, ref int iMsgNumb)
        {
            // The same insert as CreateProcedure, but with its own fixed status and type and with
            // OrganizationNameTmp instead of organizationName. It sends no replies.
            String strQuery = String.Format("INSERT INTO  ED_PROCEDURES (PROC_EVELOPEID, PROC_PROCEDUREID, PROC_CUSTCODE, " +
                " PROC_USERNAME, PROC_USERID,  PROC_ORG,   PROC_EDVERSION, " +
                " PROC_STARTTIME,                               PROC_LMSGTIME, PROC_STATUS, PROC_TYPE) " +
                "values ('{0}', '{1}', '{2}', " +
                "'{3}', '{4}', '{5}', '{6}', " +
                "'{7}', '{8}', 'Регистрация ДО-2', 'ДО-2'); ", SqlText(message.envelopeID), SqlText(message.newProcedureId), SqlText(message.customsCode),
                    SqlText(message.userName), SqlText(message.userID), SqlText(message.OrganizationNameTmp), SqlText(message.versionFormat),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            int idProc = database.ExecuteInsertQuery(strQuery);
            string fNameTo = CopyXMLFile(message.userName, message.newProcedureId, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "-001.XML", iXMLfName);

            String sqlQuery = String.Format("INSERT INTO  ED_MESSAGES (MSG_NUMB, MSG_PROCEDUREID, MSG_EVELOPEID, " +
                                   " MSG_INTIME, MSG_TYPE,  MSG_TOCUSTDIRECTION, " +
                                   " MSG_FILENAME) values ('{0}', '{1}', '{2}', " +
                                   " '{3}', '{4}', '{5}', " +
                                   " '{6}'); ",
                                   idProc, SqlText(message.newProcedureId), SqlText(message.envelopeID),
                                   DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), SqlText(message.messageType),
                                   "1", SqlText(fNameTo)); //1 - входящее, 0 -исходящее

            database.ExecuteInsertQuery(sqlQuery);
            // Records the archive path so that the caller's path switch and the PROC_CURR_DT
            // update use the moved file.
            message.xmlFileName = fNameTo;
            iMsgNumb = idProc;
        }

        //Создание процедуры и запись ее в базу 5.14.8
        private void CreateOper(String iXMLfName, ref int iMsgNumb)
        {
            // The same as CreateDo2 except that message.xmlFileName is not updated.
            String strQuery = String.Format("INSERT INTO  ED_PROCEDURES (PROC_EVELOPEID, PROC_PROCEDUREID, PROC_CUSTCODE, " +
                " PROC_USERNAME, PROC_USERID,  PROC_ORG,   PROC_EDVERSION, " +
                " PROC_STARTTIME,                               PROC_LMSGTIME, PROC_STATUS, PROC_TYPE) " +
                "values ('{0}', '{1}', '{2}', " +
                "'{3}', '{4}', '{5}', '{6}', " +
                "'{7}', '{8}', 'Операции с товарами', 'Операции'); ", SqlText(message.envelopeID), SqlText(message.newProcedureId), SqlText(message.customsCode),
                    SqlText(message.userName), SqlText(message.userID), SqlText(message.OrganizationNameTmp), SqlText(message.versionFormat),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            int idProc = database.ExecuteInsertQuery(strQuery);
            string fNameTo = CopyXMLFile(message.userName, message.newProcedureId, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "-001.XML", iXMLfName);

            String sqlQuery = String.Format("INSERT INTO  ED_MESSAGES (MSG_NUMB, MSG_PROCEDUREID, MSG_EVELOPEID, " +
                                   " MSG_INTIME, MSG_TYPE,  MSG_TOCUSTDIRECTION, " +
                                   " MSG_FILENAME) values ('{0}', '{1}', '{2}', " +
                                   " '{3}', '{4}', '{5}', " +
                                   " '{6}'); ",
                                   idProc, SqlText(message.newProcedureId), SqlText(message.envelopeID),
                                   DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), SqlText(message.messageType),
                                   "1", SqlText(fNameTo)); //1 - входящее, 0 -исходящее

            database.ExecuteInsertQuery(sqlQuery);
            iMsgNumb = idProc;
        }

        //Создание процедуры и запись ее в базу 5.14.8
        private void CreateDo3(String iXMLfName, ref int iMsgNumb)
        {
            // Only the procedure row is written here; the incoming file gets no ED_MESSAGES row.
            String strQuery = String.Format("INSERT INTO  ED_PROCEDURES (PROC_EVELOPEID, PROC_PROCEDUREID, PROC_CUSTCODE, " +
                " PROC_USERNAME, PROC_USERID,  PROC_ORG,   PROC_EDVERSION, " +
                " PROC_STARTTIME,                               PROC_LMSGTIME, PROC_STATUS, PROC_TYPE) " +
                "values ('{0}', '{1}', '{2}', " +
                "'{3}', '{4}', '{5}', '{6}', " +
                "'{7}', '{8}', 'Запрос ДО-3', 'ДО-3'); ", SqlText(message.envelopeID), SqlText(message.newProcedureId), SqlText(message.customsCode),
                    SqlText(message.userName), SqlText(message.userID), SqlText(message.OrganizationNameTmp), SqlText(message.versionFormat),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));


            int idProc = database.ExecuteInsertQuery(strQuery);
            // The archive path that CopyXMLFile returns is not kept.
            CopyXMLFile(message.userName, message.newProcedureId, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "-001.XML", iXMLfName);
            iMsgNumb = idProc;
        }

        //Создание процедуры и запись ее в базу 5.14.8
        private void CreateTreb(String iXMLfName, ref int iMsgNumb)
        {
            // Follows the same steps as CreateDo3, with its own fixed status and type.
            String strQuery = String.Format("INSERT INTO  ED_PROCEDURES (PROC_EVELOPEID, PROC_PROCEDUREID, PROC_CUSTCODE, " +
                " PROC_USERNAME, PROC_USERID,  PROC_ORG,   PROC_EDVERSION, " +
                " PROC_STARTTIME,                               PROC_LMSGTIME, PROC_STATUS, PROC_TYPE) " +
                "values ('{0}', '{1}', '{2}', " +
                "'{3}', '{4}', '{5}', '{6}', " +
                "'{7}', '{8}', 'Требоваание', 'ТРЕБ'); ", SqlText(message.envelopeID), SqlText(message.newProcedureId), SqlText(message.customsCode),
                    SqlText(message.userName), SqlText(message.userID), SqlText(message.OrganizationNameTmp), SqlText(message.versionFormat),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));


            int idProc = database.ExecuteInsertQuery(strQuery);
            CopyXMLFile(message.userName, message.newProcedureId, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "-001.XML", iXMLfName);
            iMsgNumb = idProc;
        }

        //Метод переносит файл полученную из внешней системы на свое место
        private String CopyXMLFile(string nsUser, string nsProc, string nsNewFName, string nsOldFName)
        {
            //определяем папку назначения
            string fFolder = nsUser.Replace("/", "");
            // Removing '/' and ':' turns the user name into a single folder name. This is the same
            // rule WriteMsgToBase and SendMessage use, so all of a procedure's files end up in one
            // folder.
            fFolder = fFolder.Replace(":", "");
            String fExchange = Application.StartupPath + "\\Exchange\\";
            // Both folder levels are checked against Exchange before anything is created or
            // copied.
            fFolder = InFolder(fExchange, fExchange + fFolder);

            //Проверяем наличие папки с пользовательскими логами - если нет, то создаем
            if (Directory.Exists(fFolder) == false) Directory.CreateDirectory(fFolder);
            // A "\\" is appended between the two parts, so an empty procedure ID leaves the file
            // directly under the user folder once the path is normalized.
            fFolder = InFolder(fExchange, fFolder + "\\" + nsProc);
            if (Directory.Exists(fFolder) == false) Directory.CreateDirectory(fFolder);

            // The file is moved by copying and then deleting, so if the copy fails the source
            // stays where it was.
            File.Copy(nsOldFName, fFolder + '\\' + nsNewFName);
            File.Delete(nsOldFName);

            return fFolder + '\\' + nsNewFName;
        }

        //***********************************************************************************************
        //Запись в лог-файл
        //***********************************************************************************************
        private void WriteLog(String nStr)
        {
            // The log file is opened and closed on each call, so no handle stays open between
            // writes. m_iLogFile holds only the most recent writer.
            if (File.Exists(m_sAppPathLog) == false)
            {
                m_iLogFile = new StreamWriter(m_sAppPathLog);
            }
            else
            {
                m_iLogFile = File.AppendText(m_sAppPathLog);
            }

            m_iLogFile.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "    " + nStr);
            m_iLogFile.Close();

            // A blank or whitespace-only entry adds only a line break to the box, while the file
            // still gets a timestamped line.
            if (nStr.Trim().Length == 0)
            {
                m_txtErrList.AppendText("\r\n");
            }
            else
            {
                // Once the box holds more than 900 lines, it is cleared before the new entry; for
                // example, at 901 lines the next entry is left as the only text.
                if (m_txtErrList.Lines.Length > 900)
                {
                    m_txtErrList.Clear();
                }
                m_txtErrList.AppendText(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "    " + nStr + "\r\n");
            }
        }

    }
}
