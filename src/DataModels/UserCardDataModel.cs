/*
 * Describes one person's card: name, guid, when they were paired, a location, a picture URL and
 * social handles.
 */
using System;

namespace SparkApp.DataModels
{
    public class UserCardDataModel
    {
        public string FullName { get; set; }
        public string UserGuid { get; set; }
        public DateTime paired { get; set; }
        public string Location { get; set; }
        public string ProfilePicUrl { get; set; }
        public SocialsModel Socials { get; set; }

        /// <summary>
        /// Socials starts as an empty SocialsModel rather than null, while paired stays
        /// DateTime.MinValue until set.
        /// </summary>
        public UserCardDataModel()
        {
            Socials = new SocialsModel(); 
        }
    }
}
