using System;
using System.IO;

namespace G.DeskCommon
{
    /// <summary>
    /// Appends log lines to logs/yyyyMMdd.log beside the program.
    /// </summary>
    public class Logger
    {
        public static Logger Current = new Logger();
        private static object _sync = new object();

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        private void Write(string level, string message)
        {
            lock (_sync)
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    string.Format("{0:HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}
