// The back end's own types for what the app sends and gets (stand-in for the app's back end).
using System;
using System.Collections.Generic;

namespace SparkServer
{
    public class Reply
    {
        public string Response { get; set; }
        public object Object { get; set; }
        public object ObjectList { get; set; }
    }

    public class Credentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class NewAccount
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
    }

    public class DeviceId
    {
        public string UserGuid { get; set; }
        public string deviceID { get; set; }
    }

    public class Socials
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

    public class TagInfo
    {
        public string TagSerial { get; set; }
        public bool TagIsInDatabase { get; set; }
        public string TagOwnerGuid { get; set; }
        public string TagOwnerName { get; set; }
        public string TagDescName { get; set; }
    }

    public class TagSpark
    {
        public TagInfo nfcTagInfo { get; set; }
        public double LocationLong { get; set; }
        public double LocationLat { get; set; }
    }

    public class QrInfo
    {
        public string QrGuid { get; set; }
        public bool GuidIsInDatabase { get; set; }
        public string GuidOwnerGuid { get; set; }
        public string GuidOwnerName { get; set; }
        public double LocationLong { get; set; }
        public double LocationLat { get; set; }
    }

    public class DirectInfo
    {
        public string DirectUserguid { get; set; }
        public bool GuidIsInDatabase { get; set; }
        public string GuidOwnerName { get; set; }
        public double LocationLong { get; set; }
        public double LocationLat { get; set; }
    }

    public class SparkPair
    {
        public string TargetUserGuid { get; set; }
        public string CurrentUserGuid { get; set; }
    }

    public class LogEntry
    {
        public string Type { get; set; }
        public string Object { get; set; }
    }

    public class Account
    {
        public string GUID { get; set; }
        public string FullName { get; set; }
        public string UserName { get; set; }
        public Dictionary<string, string> AccountDetails { get; set; }
        public Socials AccountSocials { get; set; }
        public string deviceID { get; set; }
        public List<TagInfo> NFCTags { get; set; }
        public string QrGuid { get; set; }
    }

    public class UserCard
    {
        public string FullName { get; set; }
        public string UserGuid { get; set; }
        public DateTime paired { get; set; }
        public string Location { get; set; }
        public string ProfilePicUrl { get; set; }
        public Socials Socials { get; set; }
    }

    public class User
    {
        public string Guid { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public string QrGuid { get; set; }
        public string DeviceId { get; set; }
        public Socials Socials { get; set; } = new Socials();
        public byte[] Picture { get; set; }
    }

    public class Tag
    {
        public string Serial { get; set; }
        public string OwnerGuid { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Two users sparked: From sparked with To, at a time and place; each accepts on its own.
    /// </summary>
    public class Spark
    {
        public string From { get; set; }
        public string To { get; set; }
        public DateTime Paired { get; set; }
        public string Location { get; set; }
        public HashSet<string> AcceptedBy { get; } = new HashSet<string>();

        public bool Joins(string a, string b)
        {
            return (From == a && To == b) || (From == b && To == a);
        }

        public string Other(string guid)
        {
            return From == guid ? To : From;
        }
    }
}
