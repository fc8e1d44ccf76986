/*
 * Keeps the signed-in user's state in static members shared across the app: identity, session
 * guid, account details, socials, friend lists, NFC tags and a few flags. RestHelper and
 * CustomWebRequestObject read SessionGuid from here, and Logout returns every other member to its
 * starting value.
 */
using SparkApp.DataModels;
using System.Collections.Generic;

namespace SparkApp.Modules
{
    public class UserControl
    {
        public static Dictionary<string,string> AccountDetails = new Dictionary<string, string>();
        public static string UserName { get; set; }
        public static string UserGuid { get; set; }
        public static string FullName { get; set; }
        public static string QRGuid { get; set; }
        public static SocialsModel SocialDetails = new SocialsModel();
        public static string SessionGuid { get; set; }
        public static List<UserCardDataModel> FriendsConfirmed = new List<UserCardDataModel>();
        public static List<UserCardDataModel> Friends = new List<UserCardDataModel>();
        public static string deviceID { get; set; }
        public static List<NFCInfoModel> NFCTags = new List<NFCInfoModel>();
        public static bool DisplayNoNfcNotification = true;
        public static bool RetrieveAllConfirmedFriends = true;
        public static bool RetrieveAllFriends = true;

        /// <summary>
        /// Collections get new instances instead of Clear, so code still holding an old list keeps
        /// its old items; SessionGuid is left unchanged, so later requests still send it.
        /// </summary>
        public static void Logout()
        {
            deviceID = null;
            UserName = null;
            UserGuid = null;
            FullName = null;
            QRGuid = null;
            AccountDetails = new Dictionary<string, string>();
            DisplayNoNfcNotification = true;
            RetrieveAllConfirmedFriends = true;
            RetrieveAllFriends = true;
            FriendsConfirmed = new List<UserCardDataModel>();
            Friends = new List<UserCardDataModel>();
            SocialDetails = new SocialsModel();
            NFCTags = new List<NFCInfoModel>();
        }
    }
}
