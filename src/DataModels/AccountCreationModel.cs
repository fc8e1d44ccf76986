/*
 * Carries the user name, password, email and full name used to create an account.
 */
namespace SparkApp.DataModels
{
    public class AccountCreationModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
    }
}
