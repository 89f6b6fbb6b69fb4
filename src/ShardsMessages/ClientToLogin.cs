// The client's shared message library: messages the client sends to the login server.
namespace ShardsMessages.ClientToLogin
{
    public class LoginHandshake
    {
        /// <summary>
        /// The name is a fixed string, so renaming the class leaves the message's identity
        /// unchanged.
        /// </summary>
        public const string MessageName = "ClientToLogin.LoginHandshake";
        public string Username;
        public string Password;
        public string AuthCode;
    }

    public class ServerSelected
    {
        public const string MessageName = "ClientToLogin.ServerSelected";
        public string AddressStr;
    }

    public class LoginCreateAccountForSteamID
    {
        public const string MessageName = "ClientToLogin.LoginCreateAccountForSteamID";
        public string EmailAddress;
    }

    public class LoginLinkAccountToSteamID
    {
        public const string MessageName = "ClientToLogin.LoginLinkAccountToSteamID";
        public string Username;
        public string Password;
        public string AuthCode;
    }
}
