/*
 * Describes a QR guid, whether it is in the database, its owner's guid and name, and a longitude
 * and latitude.
 */
namespace SparkApp.DataModels
{
    public class QrInfoModel
    {
        public string QrGuid { get; set; }
        public bool GuidIsInDatabase { get; set; }
        public string GuidOwnerGuid { get; set; }
        public string GuidOwnerName { get; set; }
        public double LocationLong { get; set; }
        public double LocationLat { get; set; }

        public QrInfoModel()
        {
        }

        /// <summary>
        /// Only QrGuid is set; every other member keeps its default.
        /// </summary>
        public QrInfoModel(string guid)
        {
            QrGuid = guid;
        }
    }
}
