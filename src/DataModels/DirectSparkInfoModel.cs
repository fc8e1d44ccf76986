/*
 * Describes a user guid, whether it was found in the database, its owner's name, and a longitude
 * and latitude.
 */
namespace SparkApp.DataModels
{
    public class DirectSparkInfoModel
    {
        public string DirectUserguid { get; set; }
        public bool GuidIsInDatabase { get; set; }
        public string GuidOwnerName { get; set; }
        public double LocationLong { get; set; }
        public double LocationLat { get; set; }
    }
}
