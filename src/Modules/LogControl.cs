/*
 * Posts log messages to the back end's Log/AddLog, each wrapped in a CustomWebRequestObject whose
 * Type is the event type; the constructor's flag decides whether a failed post reaches the caller.
 */
using System;
using Newtonsoft.Json;
using SparkApp.DataModels;

namespace SparkApp.Modules
{
    public class LogControl
    {
        bool CrashOnLogFail { get; set; }

        public LogControl(bool handleNoInternet)
        {
            // Passing true for handleNoInternet keeps failures quiet; false makes every failure
            // rethrow to the caller.
            CrashOnLogFail = !handleNoInternet; 
        }

        /// <summary>
        /// Sends the message to the back end's log when logging is on. A failed post is swallowed
        /// unless CrashOnLogFail is set.
        /// </summary>
        public void Log(string message, string eventtype)
        {
            if (!GlobalProjectSettings.EnableLogging)
            {
                return;
            }

            var logRequest = new CustomWebRequestObject<string>()
            {
                Type = eventtype,
                Object = message
            };

            try
            {
                // The current UserGuid goes as the user key; an empty or HTML reply makes
                // ConvertJsonToObject show a toast and return null, so reading Response throws and
                // lands in the catch like any other failure.
                var response = RestHelper.ConvertJsonToObject<CustomWebRequestObject<string>>(RestHelper.Post(GlobalProjectSettings.BaseURL, "Log/AddLog", JsonConvert.SerializeObject(logRequest), UserControl.UserGuid).Content);
                if (response.Response != "Success")
                {
                    throw new Exception("The log was not saved: " + response.Response);
                }
            }
            catch (Exception)
            {
                if (CrashOnLogFail)
                {
                    throw;
                }
            }
        }
    }
}
