namespace lorreVik
{
    /// <summary>
    /// Сценарий СВХ: признак включения, текст для редактора сценариев и ключ в настройках.
    /// </summary>
    class ed2ScriptElement
    {
        public bool m_sIsActive;
        public string m_sText;
        public string m_sName;

        public ed2ScriptElement(bool n_sIsActive, string n_sText, string n_sName)
        {
            m_sIsActive = n_sIsActive;
            m_sText = n_sText;
            m_sName = n_sName;
        }
    }
}
