/*
 * Reads a username and password from the console, then for each .job file in c:\windows\tasks runs
 * schtasksXP with /change to set that task's run-as account, using the file name without its
 * extension as the task name. Every argument passes through QuoteArgument, and each process is
 * waited on before the next starts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;

namespace TaskScheduleJobConverter
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("username:");
            // The same credentials are applied to every task found.
            string un = Console.ReadLine();
            Console.WriteLine("password:");
            string pw = Console.ReadLine();
            var jobFiles = Directory.GetFiles(@"c:\windows\tasks", "*.job");

            if (jobFiles == null || jobFiles.Count() == 0)
            {
                Console.WriteLine("No .job files found to process");
            }
            else
            {
                foreach (var jobFile in jobFiles)
                {
                    string taskName = Path.GetFileNameWithoutExtension(jobFile);
                    string arguments = string.Format(@"/change /TN {0} /RU {1} /RP {2}", QuoteArgument(taskName), QuoteArgument(un), QuoteArgument(pw));
                    // This matches arguments except that the password is masked, so it never reaches
                    // the console.
                    string displayArgs = string.Format(@"/change /TN {0} /RU {1} /RP {2}", QuoteArgument(taskName), QuoteArgument(un), "********");
                    ProcessStartInfo start = new ProcessStartInfo("schtasksXP", arguments);
                    start.UseShellExecute = false;
                    Console.WriteLine(start.FileName + " " + displayArgs);
                    using Process proc = Process.Start(start);
                    // Waiting makes each change finish before the next task's process is started.
                    proc.WaitForExit();
                }
            }
            Console.WriteLine("DONE");
            Console.WriteLine("Press any key to continue...");
            Console.ReadKey();
        }

        /// <summary>
        /// Wraps value in double quotes so that Windows argument parsing reads it back as one
        /// literal argument, and null becomes "". Backslashes are counted and doubled only when a
        /// quote follows them, so a\"b becomes "a\\\"b".
        /// </summary>
        static string QuoteArgument(string value)
        {
            if (value == null)
            {
                value = string.Empty;
            }
            var sb = new StringBuilder();
            sb.Append('"');
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so that the closing quote stays unescaped, so
            // C:\dir\ becomes "C:\dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
