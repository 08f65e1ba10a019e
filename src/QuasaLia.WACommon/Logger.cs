/*
 * Appends each error as one line, prefixed with the local time, to a log file under the
 * application base directory.
 */
using System;
using System.IO;

namespace QuasaLia.WACommon.Log
{
    /// <summary>
    /// Appends errors to App_Data/error.log under the application's folder.
    /// </summary>
    public static class Logger
    {
        public static void WriteErrorLog(object error)
        {
            // CreateDirectory does nothing when the folder already exists, so the first write also
            // works when App_Data is missing.
            string folder = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data")).FullName;
            File.AppendAllText(Path.Combine(folder, "error.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + error + Environment.NewLine);
        }
    }
}
