/*
 * Pairs an NFC tag's info with a longitude and latitude.
 */
namespace SparkApp.DataModels
{
    public class NFCSparkDataModel
    {
        public NFCInfoModel nfcTagInfo { get; set; }
        public double LocationLong { get; set; }
        public double LocationLat { get; set; }
    }
}
