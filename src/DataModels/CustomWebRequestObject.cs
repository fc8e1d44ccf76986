/*
 * Wraps a payload of type T, sent either as one Object or as an ObjectList, with Type,
 * ControllerType and Response strings; LogControl sends one and reads Response from the reply.
 */
using SparkApp.Modules;
using System;
using System.Collections.Generic;

namespace SparkApp.DataModels
{
    public class CustomWebRequestObject<T>
    {
        public string Type { get; set; }
        public string ControllerType { get; set; }
        public string Response { get; set; }
        public List<T> ObjectList { get; set; }
        public T Object { get; set; }

        //logging variables

        public string ActionURL { get; set; }
        public string ActionIP { get; set; }

        /// <summary>
        /// Has no setter, so JSON output carries whatever UserControl.SessionGuid holds at that
        /// moment, and a value arriving in incoming JSON is not stored.
        /// </summary>
        public string DeviceSessionID
        {
            get { return UserControl.SessionGuid; }
        }
        private string sessionGuid
        {
            get { return UserControl.SessionGuid; }
        }
    }
}
