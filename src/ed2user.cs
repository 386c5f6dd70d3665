/*
 * Holds one exchange user's settings as plain public fields: a name, an ID, an on/off flag, and
 * the inbox and outbox folder paths. The constructor sets all of them, and they stay writable
 * afterwards.
 */
namespace lorreVik
{
    /// <summary>
    /// Пользователь обмена: имя, идентификатор, признак активности, входящий и исходящий каталоги.
    /// </summary>
    class ed2user
    {
        public string m_sUserName;
        public string m_sUserID;
        public bool m_bIsActive;
        public string m_sInFolder;
        public string m_sOutFolder;

        public ed2user(string n_sUserName, string n_sUserID, bool n_bIsActive, string n_sInFolder, string n_sOutFolder)
        {
            m_sUserName = n_sUserName;
            m_sUserID = n_sUserID;
            m_bIsActive = n_bIsActive;
            m_sInFolder = n_sInFolder;
            m_sOutFolder = n_sOutFolder;
        }
    }
}
