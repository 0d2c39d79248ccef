/*
 * Appends one tab-separated line per call to a text file, but only while the static LogEnabled
 * flag is set, with the caller's file, line and member filled in by the compiler attributes.
 */
using System;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;

namespace InGameCommonLibrary
{
  class Log
  {
    internal static bool LogEnabled = false;

    internal static void LogMessage(string message, string logFile = "Log.txt", [CallerFilePath] string sourceFile = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNum = 0)
    {
      if (!LogEnabled)
      {
        return;
      }

      // Only the caller's file name is kept, not its full path, and the time carries milliseconds.
      string toLog = $"{DateTime.Now.ToString("HHmmss.fff")}\t{Path.GetFileName(sourceFile)}:{lineNum}\t\t{memberName}\t\t{message}";
      try
      {
        using (StreamWriter outFile = new StreamWriter(logFile, true))
        {
          outFile.WriteLine(toLog);
        }
      }
      catch (Exception)
      {
        // A failed open or write is retried once after a 50 ms pause; if that also throws, the
        // message is dropped.
        Thread.Sleep(50);
        try
        {
          using (StreamWriter outFile = new StreamWriter(logFile, true))
          {
            outFile.WriteLine(toLog);
          }
        }
        catch (Exception)
        {
          // just forget it, too much hassle to log it.
        }
      }
    }
  }
}
