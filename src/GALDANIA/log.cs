using System;
using System.Collections.Generic;
using System.IO;

namespace GALDANIA
{
    /// <summary>
    /// Records the "type*hardware*primary*secondary" mark of each HID device read, in
    /// log\mark.txt beside the program.
    /// </summary>
    public static class log
    {
        static readonly object sync = new object();

        static string MarkPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log", "mark.txt"); }
        }

        public static void writelogMark(string mark)
        {
            lock (sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(MarkPath));
                File.AppendAllLines(MarkPath, new[] { mark });
            }
        }

        /// <summary>
        /// The recorded marks, the most recent first.
        /// </summary>
        public static List<string> Read()
        {
            lock (sync)
            {
                List<string> marks = File.Exists(MarkPath) ? new List<string>(File.ReadAllLines(MarkPath)) : new List<string>();
                marks.Reverse();
                return marks;
            }
        }
    }
}
