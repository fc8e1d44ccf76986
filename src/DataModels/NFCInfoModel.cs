/*
 * Describes an NFC tag by its serial, whether it is in the database, its owner's guid and name,
 * and a descriptive name.
 */
namespace SparkApp.DataModels
{
    public class NFCInfoModel
    {
        public string TagSerial { get; set; }
        public bool TagIsInDatabase { get; set; }
        public string TagOwnerGuid { get; set; }
        public string TagOwnerName { get; set; }
        public string TagDescName { get; set; }
        public NFCInfoModel()
        {
        }

        /// <summary>
        /// Sets only TagSerial; the lookup and owner fields stay false or null.
        /// </summary>
        public NFCInfoModel(string serial)
        {
            TagSerial = serial;
        }
    }
}
