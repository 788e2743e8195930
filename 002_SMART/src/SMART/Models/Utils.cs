/*
 * Small helpers used by the models: lenient date parsing, moving a processed file into a done
 * folder, lazy sequences of days or month steps, and a WebClient that gives each of its requests a
 * fixed timeout. The helpers share no state. Parsing and file-moving failures are swallowed, so a
 * caller gets a default date or an unmoved file instead of an exception.
 */
using SMART.Alerts;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;

namespace SMART.Models
{
    public static class Utils
    {


        public static DateTime ConvertStringToDateTime(string dateTime, string format)
        {
            try
            {
                // A null or empty format falls back to the year-month-day pattern. The null
                // provider lets the current culture supply the formatting rules.
                if (string.IsNullOrEmpty(format))
                    format = "yyyy-MM-dd";

                return DateTime.ParseExact(dateTime, format, null);
            }
            catch (Exception)
            {
                // Any failure, including a null or mismatched input, returns DateTime.MinValue,
                // which a caller cannot tell apart from a parsed minimum date.
                return new DateTime();
            }
        }

        public static void MoveFileToDoneFolder(string filepath, string doneFolderFilePath)
        {
            try
            {
                if (!Directory.Exists(doneFolderFilePath))
                {
                    Directory.CreateDirectory(doneFolderFilePath);
                }

                string fileName = Path.GetFileName(filepath);
                string doneFolderFile = Path.Combine(doneFolderFilePath, fileName);

                // File.Move throws when the target already exists, so an earlier file with the
                // same name is deleted first and the newest file wins.
                if (File.Exists(doneFolderFile))
                {
                    LogHelper.LogDebug($"The file {doneFolderFile} already exists in the done folder, deleting the existing file.");
                    File.Delete(doneFolderFile);
                }

                File.Move(filepath, doneFolderFile);
            }
            catch (Exception e)
            {
                // Errors are only logged: the caller gets no signal, and the source file may still
                // be in place.
                LogHelper.LogError(e);
            }
        }

        public static IEnumerable<DateTime> EachDay(DateTime from, DateTime to)
        {
            // Both ends are inclusive and the time of day is dropped, so going from late on one
            // day to early three days later yields four midnights. If from is after to, nothing is
            // yielded. The sequence is lazy and is recomputed on each enumeration.
            for (var day = from.Date; day.Date <= to.Date; day = day.AddDays(1))
                yield return day;
        }

        /// <summary>
        /// A months value of zero or less never passes to, so the loop would not end. Each date is
        /// counted from from, so from Jan 31 with 1 the next dates are Feb 28 or 29, then Mar 31.
        /// </summary>
        public static IEnumerable<DateTime> EachNrMonths(DateTime from, DateTime to, int months)
        {
            for (int i = 0; from.Date.AddMonths(i * months) <= to.Date; i++)
                yield return from.Date.AddMonths(i * months);
        }

    }


    public class WebClientWithTimeout : WebClient
    {
        int timeout;
        public WebClientWithTimeout(int timeout)
        {
            this.timeout = timeout;
        }
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest w = base.GetWebRequest(uri);
            // WebRequest.Timeout is in milliseconds, so a timeout of 5000 allows five seconds for
            // each request this client builds.
            w.Timeout = timeout;
            return w;
        }
    }
}
