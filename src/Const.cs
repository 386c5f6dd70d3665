/*
 * Declares compile-time constants grouped into nested structs: App.VERSION and EMUL.MAX_STEP.
 */
using System.Windows.Forms;

namespace lorreVik
{
    public static class Const
    {
        //Общие постоянные
        public struct App
        {
            public const string VERSION = "0.40";
        }

        //служебные константы
        public struct EMUL
        {
            public const int MAX_STEP = 10;
        }
    }
}
