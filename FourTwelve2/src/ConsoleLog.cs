/*
 * Debug-output wrappers marked Conditional("DEBUG"). In builds without that symbol, calls and
 * their argument evaluation are removed.
 */
using System.Diagnostics;

namespace FourTwelve2
{
    public static class ConsoleLog
    {
        [Conditional("DEBUG")]
        public static void WriteLine(string txt)
        {
            System.Diagnostics.Debug.WriteLine(txt);
        }

        [Conditional("DEBUG")]
        public static void WriteLine(string format, params object[] arg)
        {
            System.Diagnostics.Debug.WriteLine(format, arg);
        }
    }
}
