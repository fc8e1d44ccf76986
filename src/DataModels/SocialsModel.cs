/*
 * Holds two plain models: a user guid paired with a device id, and a set of social handles.
 */
namespace SparkApp.DataModels
{
    public class UpdateDeviceIDModel
    {
        public string UserGuid { get; set; }
        public string deviceID { get; set; }
    }
    /// <summary>
    /// Besides five fixed handles, three Custom slots each come with a matching CustomNUser string,
    /// kept side by side as a pair.
    /// </summary>
    public class SocialsModel
    {
        public string FacebookHandle { get; set; }
        public string InstagramHandle { get; set; }
        public string SnapchatHandle { get; set; }
        public string TwitterHandle { get; set; }
        public string LinkedInHandle { get; set; }

        public string Custom1 { get; set; }
        public string Custom1User { get; set; }
        public string Custom2 { get; set; }
        public string Custom2User { get; set; }
        public string Custom3 { get; set; }
        public string Custom3User { get; set; }
    }
}
