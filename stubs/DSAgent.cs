// Stand-in for the vendor's remote registration service (DSAgent), which is not rebuilt here:
// it calls no network and answers as for an unregistered installation (no FIRM).
namespace NRAR.RestAPI.Server
{
    public class AuthenticationResponse
    {
        public string FIRM;
    }

    public static class DSAgent
    {
        public static AuthenticationResponse CheckAuthentication(string user, string password, string url, int value1, int value2)
        {
            return new AuthenticationResponse();
        }
    }
}
