/*
 * Holds one validation error entry: a type, two XPATH conditions each paired with an error string,
 * and a description, all stored through plain get/set properties with no checks.
 */
using System;

namespace lorreVik
{
    /// <summary>
    /// No defaults are set, so the strings start as null and both conditions start as false until
    /// assigned.
    /// </summary>
    class DocError
    {
        // Тип
        string vType;
        public string Type
        {
            get { return vType; }
            set { vType = value; }
        }
        // Условие XPATH 1
        bool vUsl1;
        public bool Usl1
        {
            get { return vUsl1; }
            set { vUsl1 = value; }
        }

        // Ошибка XPATH 1
        string vStr1;
        public string Str1
        {
            get { return vStr1; }
            set { vStr1 = value; }
        }

        // Условие XPATH 2
        bool vUsl2;
        public bool Usl2
        {
            get { return vUsl2; }
            set { vUsl2 = value; }
        }

        // Ошибка XPATH 2
        string vStr2;
        public string Str2
        {
            get { return vStr2; }
            set { vStr2 = value; }
        }

        string vDescription;
        public string Description
        {
            get { return vDescription; }
            set { vDescription = value; }
        }
    }
}
