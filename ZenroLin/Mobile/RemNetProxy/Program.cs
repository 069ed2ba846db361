using System;
using System.Linq;

namespace ZenroLin.Mobile.RemNetProxy
{
    /// <summary>
    /// The process exits right after Process.Start, never waiting for the started program.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // if it doesn't contain -RASERROR param we will start RemNet exe
            if (args.Where(a => "-RASERROR".Equals(a, StringComparison.OrdinalIgnoreCase)).Count() == 0)
            {
                // Arguments are rejoined with single spaces; one that itself contains spaces is
                // quoted so it stays whole. The result always ends with one trailing space.
                string cmdArgs = "";

                foreach (string sArg in args)
                    cmdArgs += (sArg.Contains(" ") ? "\"" + sArg + "\"" : sArg) + " ";

                System.Diagnostics.Process.Start(@"\Windows\RemNet.exe", cmdArgs);
            }
            // if it does contain -RASERROR parameter we will run Config.exe -r
            else
            {
                // The reset flag is fixed; any other arguments passed with -RASERROR are dropped.
                System.Diagnostics.Process.Start(@"\Program Files\Zenrolin\Config.exe", @"-r");      
            }
        }
    }
}
