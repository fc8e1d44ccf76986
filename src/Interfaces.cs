/*
 * Declares platform service contracts for toasts and NFC state checks, plus parameterless
 * delegates used as event signatures for friend updates and page navigation.
 */
namespace SparkApp
{
    public interface Toast
    {
        void Show(string message);
    }

    public interface NFCEnabledChecker
    {
        bool CheckEnabled();
    }

    public delegate void ConfirmFriendHandler();
    public delegate void UpdateFriendsHandler();
    public delegate void GoToLeftPageHandler();
    public delegate void GoToRightPageHandler();
    public delegate void GoToMainPageHandler();
    public delegate void UpdateFriendsConfirmedHandler();
}
