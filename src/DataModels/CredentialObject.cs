/*
 * Holds a username and a password together in one plain object.
 */
namespace SparkApp.DataModels
{
    public class CredentialObject
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
