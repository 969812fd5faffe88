/*
 * Writes timestamped log entries to the console and appends the same text to
 * DatabaseInitialization.log, a relative path resolved against the current working directory;
 * ResetLogFile deletes that file so the next entry starts a fresh log.
 */
using System;
using System.IO;

namespace ACS800DatabaseInitializer
{
    public class LogFileService
    {
        public static void ResetLogFile()
        {
            if (File.Exists("DatabaseInitialization.log"))
            {
                File.Delete("DatabaseInitialization.log");
            }
        }

        /// <summary>
        /// Each entry is a time-and-date line, the upper-cased type and message, the error text
        /// only when non-empty, then a dashed separator and a blank line.
        /// </summary>
        public static void WriteLogEntry(string message, string type, string errorMessage = null)
        {
            // Console output
            Console.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
            // type must not be null, since ToUpper is called on it.
            Console.WriteLine("{0} : {1}", type.ToUpper(), message);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                Console.WriteLine(errorMessage);
            }
            Console.WriteLine("----------------------------------------------------");
            Console.WriteLine("");

            // AppendText creates the file when it is missing.
            using (StreamWriter writer = File.AppendText("DatabaseInitialization.log"))
            {
                writer.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
                writer.WriteLine("{0} : {1}", type.ToUpper(), message);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    writer.WriteLine(errorMessage);
                }
                writer.WriteLine("----------------------------------------------------");
                writer.WriteLine("");
            }
        }
    }
}
