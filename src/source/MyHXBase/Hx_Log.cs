using System;
using System.IO;

namespace HX_Base
{
    /// <summary>
    /// a log file that several threads may write to
    /// </summary>
    public class Hx_Log
    {
        #region member variable
        private readonly string path;
        private readonly bool echoToConsole;
        private readonly LogLevel level;
        private readonly object writing = new object();
        #endregion

        #region constructor
        /// <summary>
        /// open a log
        /// </summary>
        /// <param name="path">file that the lines are appended to</param>
        /// <param name="echoToConsole">also write each line to the console</param>
        /// <param name="level">lines below this level are left out</param>
        public Hx_Log(string path, bool echoToConsole, LogLevel level)
        {
            this.path = path;
            this.echoToConsole = echoToConsole;
            this.level = level;
        }
        #endregion

        #region Public function
        /// <summary>
        /// write a message and the stack trace that goes with it
        /// </summary>
        public void Write(LogLevel lineLevel, string message, string stackTrace)
        {
            WriteLine(lineLevel, message + Environment.NewLine + stackTrace);
        }

        /// <summary>
        /// write one time-stamped line
        /// </summary>
        public void WriteLine(LogLevel lineLevel, string message)
        {
            if (lineLevel < level)
            {
                return;
            }

            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}",
                DateTime.Now, lineLevel, message, Environment.NewLine);
            lock (writing)
            {
                File.AppendAllText(path, line);
                if (echoToConsole)
                {
                    Console.Write(line);
                }
            }
        }
        #endregion
    }
}
