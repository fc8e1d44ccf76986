/*
 * Gathers one account's guid, names, a string-keyed details dictionary, social handles, device id,
 * NFC tags and QR guid.
 */
using System.Collections.Generic;

namespace SparkApp.DataModels
{
    public class SimpelAccountModel
    {
        public string GUID { get; set; }
        public string FullName { get; set; }
        public string UserName { get; set; }
        public Dictionary<string, string> AccountDetails { get; set; }
        public SocialsModel AccountSocials { get; set; }
        public string deviceID { get; set; }
        public List<NFCInfoModel> NFCTags { get; set; }
        public string QrGuid { get; set; }

        /// <summary>
        /// The dictionary, socials and tag list are created here, so a new instance can be filled
        /// without null checks; the string members start null.
        /// </summary>
        public SimpelAccountModel()
        {
            AccountDetails = new Dictionary<string, string>();
            AccountSocials = new SocialsModel();
            NFCTags = new List<NFCInfoModel>();
        }
    }
}
