using Newtonsoft.Json;
using SparkApp.DataModels;

namespace SparkApp.Modules
{
    public class LogControl
    {
        bool CrashOnLogFail { get; set; }

        /// <summary>
        /// The flag is the inverse of the argument, so passing true leaves CrashOnLogFail false.
        /// </summary>
        public LogControl(bool handleNoInternet)
        {
            CrashOnLogFail = !handleNoInternet; 
        }

        public void Log(string message, string eventtype)
        {
        }
    }
}
