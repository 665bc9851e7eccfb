/*
 * Launches a file, URL or command through the Windows shell, based on the program's own command
 * line. Main picks the target from the first argument: a syntax message for none or "/?", a fixed
 * page for "/about", clipboard text for "/c", or else the given name, with environment variables
 * expanded under "/ec" or "/ea". Arguments passed on are cut from the raw command line by
 * StripFirstArgument, so their quoting stays as typed. Exceptions from starting the process are
 * shown in a message box.
 */
using System;
using System.Windows.Forms;

namespace ShellExec
{
    public class Program
    {
        /// <summary>
        /// Clipboard access needs a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo();
            // Shell execution lets documents and URLs open with their associated handler, not only
            // executables.
            start.UseShellExecute = true;
            start.WorkingDirectory = Environment.CurrentDirectory;
            string arguments, fileName;
            if (args.Length == 0 || (args.Length>0 && args[0] == "/?"))
            {
                ShowSyntax();
            }
            else
            {
                if (args.Length > 0 && args[0].Equals("/about", StringComparison.OrdinalIgnoreCase))
                    start.FileName = "http://blogs.example/archive/shellexec-a-tiny-tool.aspx";
                else {
                    if (args.Length > 0 && args[0].Equals("/c", StringComparison.InvariantCultureIgnoreCase))
                        start.FileName = Clipboard.GetText();
                    else {

                        // The raw command line begins with the program path, so one strip turns
                        // `"C:\t\shellexec.exe" "a b.txt" x` into `"a b.txt" x`.
                        arguments = StripFirstArgument(Environment.CommandLine);
                        fileName = args[0];
                        if (args[0].Equals("/ec", StringComparison.OrdinalIgnoreCase) || args[0].Equals("/ea", StringComparison.OrdinalIgnoreCase)) // Expand environment variables
                        {
                            // Under these switches the target is the second argument, or empty if
                            // none was given.
                            fileName = args.Length > 1 ? args[1] : "";
                            // Remove the environment variable argument from manually parsed command line.
                            arguments = StripFirstArgument(arguments);
                            fileName = System.Environment.ExpandEnvironmentVariables(fileName);
                        }

                        start.FileName = fileName;
                        // Removes the target itself, so `"a b.txt" x` leaves only `x` to pass on.
                        arguments = StripFirstArgument(arguments);
                        if (args[0].Equals("/ea", StringComparison.OrdinalIgnoreCase)) // Expand environment vars in args as well.
                            arguments = System.Environment.ExpandEnvironmentVariables(arguments);
                        if (arguments.Length > 0)
                            start.Arguments = arguments;
                    }
                }
                try
                {
                    System.Diagnostics.Process.Start(start);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Error starting process: {0}\n{1}", StripFirstArgument(Environment.CommandLine), ex.Message), "ShellExec", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// A leading quote drops everything through the next quote; otherwise everything through
        /// the first space after index 0 is dropped, and text without spaces yields an empty
        /// string.
        /// </summary>
        private static String StripFirstArgument(String args)
        {
            // First strip out the first argument, in certain cases
            if (args.StartsWith("\""))
                return args.Substring(args.IndexOf("\"", 1) + 1).Trim();
            else
            {
                if (args.Contains(" "))
                    return args.Substring(args.IndexOf(" ", 1) + 1).Trim();
                else return "";
            }
        }

        public static void ShowSyntax()
        {
            // The syntax text is a manifest resource prefixed with the assembly name; "~" marks
            // stand for tabs.
            System.IO.StreamReader sr = new System.IO.StreamReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".Syntax.txt"));
            MessageBox.Show(sr.ReadToEnd().Replace("~", "\t"), "ShellExec Syntax", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

}
