/*
 * Wraps an SQLite file beside the executable that holds procedure records (ED_PROCEDURES), their
 * messages (ED_MESSAGES) and document requests (ED_REQUESTDOC), and binds query results to two
 * grids passed in by the form. Every public method builds a fresh connection through
 * SetConnection, opens it, runs one command or adapter fill, and closes it, so no connection is
 * kept between calls and the shared sql_cmd field is overwritten each time. RefreshProcedureGrid
 * and RefreshMessageGrid reload the grids, and the Get methods return single values through ref
 * parameters or return values. CheckWaiteMessage polls waiting procedures, counting each one down
 * and firing a callback once its count is used up.
 */
using System;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data;
using System.Windows.Forms;

namespace lorreVik
{
    class Database
    {
        /// <summary>
        /// Rebuilt by every SetConnection call from the startup directory.
        /// </summary>
        string iDBName;
        // Таблица: главной формы
        string iSQL_MAINGRID = "SELECT ID, PROC_ORG, PROC_EDVERSION, PROC_USERNAME, PROC_PROCEDUREID, PROC_STARTTIME, PROC_STATUS, PROC_WAITEMSG_CNT, PROC_TYPE, " +
      "OWNERNAME FROM ED_PROCEDURES";
        // Таблица: сообщений
        string iSQL_MMSGGRID = "SELECT MSG_EVELOPEID,MSG_INTIME, MSG_TYPE, MSG_TOCUSTDIRECTION, MSG_FILENAME FROM ED_MESSAGES WHERE MSG_NUMB = ";
        // Получить максимальный идентификатор сообщения по его конверту
        string SQL_MSG_GETLASTID = "SELECT MSG_TYPE, MSG_NUMB FROM ED_MESSAGES WHERE MSG_EVELOPEID = ";
        // по номеру процедуре получить первичный документ
        string SQL_MSG_GETMAINID = "SELECT ID, PROC_TYPE FROM ED_PROCEDURES WHERE PROC_PROCEDUREID = ";
        // Получить количество запрошенных документов
        string SQL_PROC_GETREQ_CNT = "SELECT PROC_REQUESTDOC_CNT FROM ED_PROCEDURES WHERE ID = ";
        // Получить количество сообщений по типу
        string GETMSG_CNT_BY_TYPE_CNT = "SELECT COUNT(*) FROM ED_MESSAGES WHERE ";
        // Обновить поля
        string SQL_MSG_UPDATE = "UPDATE ED_PROCEDURES SET ";
        // Выбрать все сообщения, которые ждут своих ответов
        string SQL_PROC_SELECTWAIT = "SELECT ID, PROC_PROCEDUREID, PROC_CUSTCODE, PROC_EDVERSION, PROC_USERNAME, PROC_USERID, " +
          "PROC_WAITEMSG_TYPE, PROC_WAITEMSG_CNT, PROC_WAITEMSG_INITEVELOPE, PROC_WAITEMSG_DOCID, PROC_CURUSER, FORMREPORT " +
          "FROM ED_PROCEDURES WHERE PROC_IS_WAITEMSG = 1";
        // Получить текущий документ процедуры
        string SQL_MSG_GETMAINDT_FNAME_DOCID = "SELECT PROC_CURR_DT FROM ED_PROCEDURES WHERE ID=";
        // Запрос: количество сообщений по запросу первичного документа
        string SQL_MSG_REGQUESTDOC_ANSWERCNT = "SELECT COUNT(*) FROM ED_REQUESTDOC WHERE ED_RQ_ISRECEIVE = 0 and ED_RQ_PROCID= ";

        /// <summary>
        /// ds and dt hold the main grid data, and dt is bound as that grid's DataSource, so the
        /// grid shows the table from the latest fill.
        /// </summary>
        DataSet ds = new DataSet();
        DataTable dt = new DataTable();
        /// <summary>
        /// ds2 and dt2 hold the message grid data in the same way.
        /// </summary>
        DataSet ds2 = new DataSet();
        DataTable dt2 = new DataTable();
        // Данные по ожидаемым сообщениям
        DataSet ds3 = new DataSet();
        DataTable dt3 = new DataTable();

        /// <summary>
        /// Each SetConnection call replaces this with a new connection object, which every method
        /// closes before it returns.
        /// </summary>
        System.Data.SQLite.SQLiteConnection sql_con;
        System.Data.SQLite.SQLiteCommand sql_cmd;
        System.Data.SQLite.SQLiteDataAdapter DB;
        System.Data.SQLite.SQLiteDataAdapter DB2;
        System.Data.SQLite.SQLiteDataAdapter DB3;
        
        /// <summary>
        /// RefreshProcedureGrid expects the first grid to have a column named "ID", both to
        /// remember the selection and to restore it.
        /// </summary>
        System.Windows.Forms.DataGridView iGridView, iMSGGridView;

        public int currentProc = 0;
        public bool updateProcGrid = true;

        /// <summary>
        /// Batch of UPDATE statements that CheckWaiteMessage builds and runs with a single
        /// ExecuteUpdateQuery call.
        /// </summary>
        string i_sUpdateMsgConcat;

        // инициализация
        public Database(ref System.Windows.Forms.DataGridView nGrid, ref System.Windows.Forms.DataGridView nMsgGrid)
        {
            // Only the grid references are stored here; the database is not touched until a method
            // opens its own connection.
            iGridView = nGrid;
            iMSGGridView = nMsgGrid;
        }

        // Set database connection
        private void SetConnection()
        {
            // The database file is always looked up in the application's startup directory.
            iDBName = Application.StartupPath + "\\ED_DATA.db";
            sql_con = new System.Data.SQLite.SQLiteConnection("Data Source=" + iDBName + ";Version=3;New=False;Compress=True;");
        }

        // обновить главный грид списка процедур
        public void RefreshProcedureGrid()
        {
            // Stays 0 when no row is selected, so afterwards only a record with ID 0 would be
            // reselected.
            int currentMainDocId = 0;
            // Выбранная процедура запоминается по ее ID
            if (iGridView.SelectedRows.Count > 0)
                currentMainDocId = Convert.ToInt32(iGridView.SelectedRows[0].Cells["ID"].Value);

            SetConnection();
            sql_con.Open();
            sql_cmd = sql_con.CreateCommand();
            DB = new SQLiteDataAdapter(iSQL_MAINGRID, sql_con);
            // Reset drops the tables from the previous fill, so Tables[0] is the new result and
            // not a stale table.
            ds.Reset();
            DB.Fill(ds);
            dt = ds.Tables[0];
            // Rebinding replaces the grid rows and loses the selection, which the loop below
            // restores.
            iGridView.DataSource = dt;
            sql_con.Close();

            // The same procedure is selected again wherever the reload placed it.
            foreach (DataGridViewRow row in iGridView.Rows)
                if (Convert.ToInt32(row.Cells["ID"].Value) == currentMainDocId)
                    row.Selected = true;
        }

        // Get last message ID
        public void GetLastMessageID(string nsProcedure, string nsInitEvelopeId, ref string nsMeType, ref int niMsgNumb)
        {
            nsMeType = "";
            niMsgNumb = 0;
            SetConnection();
            sql_con.Open();
            sql_cmd = sql_con.CreateCommand();
            // Newest row first, filtered by both envelope and procedure; a null argument is bound
            // as an empty string and only matches empty values.
            sql_cmd.CommandText = SQL_MSG_GETLASTID + "@envelopeId AND MSG_PROCEDUREID = @procedureId ORDER BY ID DESC";
            sql_cmd.Parameters.AddWithValue("@envelopeId", nsInitEvelopeId ?? "");
            sql_cmd.Parameters.AddWithValue("@procedureId", nsProcedure ?? "");
            using (SQLiteDataReader rdr = sql_cmd.ExecuteReader())
            {
                // Only the last stored row is read. With no match, the type stays empty and the
                // number stays 0.
                if (rdr.Read())
                {
                    nsMeType = rdr[0].ToString();
                    // A NULL MSG_NUMB leaves the number at 0 while the type is still returned.
                    if (rdr[1] != DBNull.Value)
                        niMsgNumb = Convert.ToInt32(rdr[1]);
                }
            }
            sql_con.Close();
        }
        // Get last message ID
        public void GetLastMessageID2(string nsInitEvelopeId, ref string nsMeType, ref int niMsgNumb)
        {
            nsMeType = "";
            niMsgNumb = 0;
            SetConnection();
            sql_con.Open();
            sql_cmd = sql_con.CreateCommand();
            // Unlike GetLastMessageID there is no procedure filter, so this returns the newest
            // message for the envelope across all procedures.
            sql_cmd.CommandText = SQL_MSG_GETLASTID + "@envelopeId ORDER BY ID DESC";
            sql_cmd.Parameters.AddWithValue("@envelopeId", nsInitEvelopeId ?? "");
            using (SQLiteDataReader rdr = sql_cmd.ExecuteReader())
            {
                if (rdr.Read())
                {
                    nsMeType = rdr[0].ToString();
                    if (rdr[1] != DBNull.Value)
                        niMsgNumb = Convert.ToInt32(rdr[1]);
                }
            }
            sql_con.Close();
        }

        // по номеру процедуре получить первичный документ
        public void GetMainID(string nsProcedure, ref int niMsgNumb, ref string nsMSGType)
        {
            niMsgNumb = 0;
            nsMSGType = "";
            SetConnection();
            sql_con.Open();
            sql_cmd = sql_con.CreateCommand();
            // With no ORDER BY, when several records share a procedure ID, SQLite decides which
            // one is read first.
            sql_cmd.CommandText = SQL_MSG_GETMAINID + "@procedureId";
            sql_cmd.Parameters.AddWithValue("@procedureId", nsProcedure ?? "");
            using (SQLiteDataReader rdr = sql_cmd.ExecuteReader())
            {
                if (rdr.Read())
                {
                    try
                    {
                        // A NULL ID makes Convert.ToInt32 throw, and the empty catch then leaves
                        // the outputs at 0 and empty.
                        if (rdr[0] != null)
                        {
                            niMsgNumb = Convert.ToInt32(rdr["ID"]);
                            nsMSGType = rdr["PROC_TYPE"].ToString();
                        }
                    }
                    catch { }
                }
            }
            sql_con.Close();
        }

        // Получить количество запрошенных документов
        public void GetRequestMSGCnt(int niMsgNumb, ref int nMSgCnt)
        {
            // Unlike the other getters, nMSgCnt is not reset: with no row or a NULL value it keeps
            // the caller's value.
            SetConnection();
            sql_con.Open();
            sql_cmd = sql_con.CreateCommand();
            sql_cmd.CommandText = SQL_PROC_GETREQ_CNT + niMsgNumb.ToString();
            using (SQLiteDataReader rdr = sql_cmd.ExecuteReader())
            {
                if (rdr.Read())
                {
                    if (rdr[0] != DBNull.Value)
                        nMSgCnt = Convert.ToInt32(rdr[0]);
                }
            }
            sql_con.Close();
        }

        // Выполнить запрос
        public int ExecuteInsertQuery(string n_txtQuery)
        {
            // The caller's text must end with a statement terminator, because a SELECT is appended
            // to it. Both run on the same fresh connection, so last_insert_rowid() returns the
            // rowid of the insert in n_txtQuery. For example, "INSERT INTO ED_MESSAGES(...)
            // VALUES(...);" returns the new row's ID. The finally block closes the connection even
            // when the query throws.
            SetConnection();
            sql_con.Open();
            int nId = 0;
            try
            {
                sql_cmd = sql_con.CreateCommand();
                // Получить идентификатор
                sql_cmd.CommandText = n_txtQuery + "SELECT last_insert_rowid();";
                using (SQLiteDataReader rdr = sql_cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        // The 64-bit rowid is narrowed with Convert.ToInt32, which throws
                        // OverflowException above the Int32 range.
                        nId = Convert.ToInt32(rdr[0]);
                    }
                }
            }
            finally
            {
                sql_con.Close();
            }

            return nId;
        }

        // Получить количество неполученных ответов на запрос документов
        public int GetRequestDocCnt(int niMsgNumb)
        {
            // Counts the procedure's requests with ED_RQ_ISRECEIVE = 0. COUNT always yields one
            // row, so the result is 0 when none are open.
            SetConnection();
            sql_con.Open();
            sql_cmd = sql_con.CreateCommand();
            sql_cmd.CommandText = SQL_MSG_REGQUESTDOC_ANSWERCNT + niMsgNumb.ToString();
            int nId = 0;
            using (SQLiteDataReader rdr = sql_cmd.ExecuteReader())
            {
                if (rdr.Read())
                {
                    nId = Convert.ToInt32(rdr[0]);
                }
            }
            sql_con.Close();

            return nId;
        }

        // Обновить таблицу сообщений
        public void RefreshMessageGrid(int nID)
        {
            SetConnection();
            sql_con.Open();
            sql_cmd = sql_con.CreateCommand();
            // Messages are matched by MSG_NUMB against the procedure ID; for example, nID 12 lists
            // the rows whose MSG_NUMB is 12.
            DB2 = new SQLiteDataAdapter(iSQL_MMSGGRID + nID.ToString(), sql_con);
            ds2.Reset();
            DB2.Fill(ds2);
            dt2 = ds2.Tables[0];
            iMSGGridView.DataSource = dt2;
            sql_con.Close();
        }

        // Обновить ожидаемое сообщение 
        public void UpdateProc_WriteWaiteMsg(int niMsgId, int nbMSGStatus, string nsMSGType, int niMsgCnt,
            string nsEnvelopeId, string nsDocumentID, int nCurrUser, string ownername, string FormReport)
        {
            // признак, что документ ждет ответа
            string sSQL = SQL_MSG_UPDATE +
              " PROC_IS_WAITEMSG=" + nbMSGStatus +
              ",  PROC_WAITEMSG_TYPE=@msgType" +
              ", PROC_WAITEMSG_CNT=" + niMsgCnt +
              ",  PROC_WAITEMSG_INITEVELOPE=@envelopeId" +
              ", PROC_WAITEMSG_DOCID=@documentId" +
              ", FORMREPORT=@formReport" +
              ", PROC_CURUSER=" + nCurrUser +
              ", OWNERNAME=@ownerName" +
              " WHERE ID=" + niMsgId;
            // Numeric values are concatenated into the text and string values are bound as
            // parameters, with nulls stored as empty strings. For example, nbMSGStatus 1 and
            // niMsgCnt 3 put the record in the set that CheckWaiteMessage selects, with a counter
            // of 3.
            SetConnection();
            sql_con.Open();
            sql_cmd = sql_con.CreateCommand();
            sql_cmd.CommandText = sSQL;
            sql_cmd.Parameters.AddWithValue("@msgType", nsMSGType ?? "");
            sql_cmd.Parameters.AddWithValue("@envelopeId", nsEnvelopeId ?? "");
            sql_cmd.Parameters.AddWithValue("@documentId", nsDocumentID ?? "");
            sql_cmd.Parameters.AddWithValue("@formReport", FormReport ?? "");
            sql_cmd.Parameters.AddWithValue("@ownerName", ownername ?? "");
            sql_cmd.ExecuteNonQuery();
            sql_con.Close();
        }
        
        // Обновление
        public void ExecuteUpdateQuery(string niSQL)
        {
            // Text of five characters or fewer, including the empty batch CheckWaiteMessage builds
            // when nothing waits, is skipped without opening a connection. A null argument throws
            // here.
            if (niSQL.Length > 5)
            {
                SetConnection();
                sql_con.Open();
                try
                {
                    sql_cmd = sql_con.CreateCommand();
                    sql_cmd.CommandText = niSQL;
                    sql_cmd.ExecuteNonQuery();
                }
                finally
                {
                    sql_con.Close();
                }
            }
        }

        // Получить текущий документ процедуры
        public void GetMainDTXMLFNameAndDocId(int niMsgNumb, ref string nsXMLFName)
        {
            SetConnection();
            sql_con.Open();
            sql_cmd = sql_con.CreateCommand();
            sql_cmd.CommandText = SQL_MSG_GETMAINDT_FNAME_DOCID + niMsgNumb.ToString();
            using (SQLiteDataReader rdr = sql_cmd.ExecuteReader())
            {
                if (rdr.Read())
                {
                        // With no matching row, nsXMLFName keeps the caller's value; a NULL column
                        // gives an empty string.
                        nsXMLFName = rdr["PROC_CURR_DT"].ToString();
                }
            }
            sql_con.Close();
        }

        // Получить кол-во сообщений по типу
        public int GetMsgTypeCount(int iMSGId, string iMSGType)
        {
            SetConnection();
            sql_con.Open();
            sql_cmd = sql_con.CreateCommand();
            // Counts the messages of one type attached to a procedure ID, and returns 0 when there
            // are none.
            sql_cmd.CommandText = GETMSG_CNT_BY_TYPE_CNT + " MSG_NUMB = " + iMSGId.ToString() + " AND MSG_TYPE = @msgType";
            sql_cmd.Parameters.AddWithValue("@msgType", iMSGType ?? "");
            int iCnt = 0;
            using (SQLiteDataReader rdr = sql_cmd.ExecuteReader())
            {
                if (rdr.Read())
                {
                    iCnt = Convert.ToInt32(rdr[0]);
                }
            }
            sql_con.Close();
            return iCnt;
        }

        /// <summary>
        /// Each call is one polling step over every procedure flagged PROC_IS_WAITEMSG = 1. A
        /// counter above zero is decremented. A counter at zero or below fills nEdMSG from the row,
        /// fires nCallFunc with the waited type, procedure ID and current user, and then clears the
        /// waiting fields. For example, a count of 2 takes three calls: 2 to 1, 1 to 0, then the
        /// callback. Updates are only written after the loop, so during the callback the rows still
        /// hold their old values, and an exception inside the loop discards the whole batch.
        /// </summary>
        public void CheckWaiteMessage(callBackForWaiteMessage nCallFunc, ref Message nEdMSG)
        {
            SetConnection();
            sql_con.Open();
            // Получить сообщения, на которые ожидается ответ
            int iMyCnt, mIDResp;
            DB3 = new SQLiteDataAdapter(SQL_PROC_SELECTWAIT, sql_con);
            ds3.Reset();
            DB3.Fill(ds3);
            dt3 = ds3.Tables[0];
            // The rows are fully loaded into dt3, so the connection can close before the loop;
            // ExecuteUpdateQuery opens its own connection later.
            sql_con.Close();
            // Cleared on every call, so only this pass's statements are executed.
            i_sUpdateMsgConcat = "";
            for (int i = 0; i < dt3.Rows.Count; i++)
            {
                // A NULL counter becomes an empty string, and Convert.ToInt32 throws a
                // FormatException on it.
                iMyCnt = Convert.ToInt32(dt3.Rows[i]["PROC_WAITEMSG_CNT"].ToString());
                mIDResp = Convert.ToInt32(dt3.Rows[i]["ID"].ToString());
                // Все сообщения получены
                if (iMyCnt <= 0)
                {
                    nEdMSG.messageType = dt3.Rows[i]["PROC_WAITEMSG_TYPE"].ToString();
                    nEdMSG.documentID = dt3.Rows[i]["PROC_WAITEMSG_DOCID"].ToString();
                    nEdMSG.envelopeID = dt3.Rows[i]["PROC_WAITEMSG_INITEVELOPE"].ToString();
                    nEdMSG.customsCode = dt3.Rows[i]["PROC_CUSTCODE"].ToString();
                    nEdMSG.newProcedureId = dt3.Rows[i]["PROC_PROCEDUREID"].ToString();
                    nEdMSG.userName = dt3.Rows[i]["PROC_USERNAME"].ToString();
                    nEdMSG.userID = dt3.Rows[i]["PROC_USERID"].ToString();
                    nEdMSG.versionFormat = dt3.Rows[i]["PROC_EDVERSION"].ToString();
                    // int.Parse requires PROC_CURUSER to hold numeric text.
                    nEdMSG.currentUser = int.Parse(dt3.Rows[i]["PROC_CURUSER"].ToString());
                    nEdMSG.FormReport = dt3.Rows[i]["FORMREPORT"].ToString();
                    // The same nEdMSG is overwritten for each row that fires, so the caller ends
                    // up holding the values of the last one.
                    nCallFunc(nEdMSG.messageType, mIDResp, nEdMSG.currentUser);
                    // This reset leaves FORMREPORT, PROC_CURUSER and OWNERNAME as they were.
                    i_sUpdateMsgConcat = i_sUpdateMsgConcat +
                      SQL_MSG_UPDATE +
                      " PROC_IS_WAITEMSG=0,  PROC_WAITEMSG_TYPE='', PROC_WAITEMSG_CNT=0, PROC_WAITEMSG_INITEVELOPE='', PROC_WAITEMSG_DOCID='' WHERE ID=" + mIDResp + ";";
                }
                else
                {
                    // The decremented value is written back, so the count drops by one per polling
                    // call.
                    iMyCnt--;
                    i_sUpdateMsgConcat = i_sUpdateMsgConcat +
                      SQL_MSG_UPDATE +
                      " PROC_WAITEMSG_CNT=" + iMyCnt +
                      " WHERE ID=" + mIDResp + ";";
                }
            }
            // Обновить записи
            ExecuteUpdateQuery(i_sUpdateMsgConcat);
        }
    }
}
