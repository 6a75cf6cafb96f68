using System;
using System.Linq;

namespace GlassHouseClient
{
    /// <summary>
    /// Signs a user in for the live link; the signed-in user's id names the channel its events
    /// arrive on.
    /// </summary>
    public class GlassHouseClientManager
    {
        private readonly string _baseUrl;
        private LoginUserProfile_Json _profile;

        public GlassHouseClientManager(string baseUrl)
        {
            _baseUrl = baseUrl;
        }

        /// <summary>
        /// apiBase such as "https://server/api/v1/"; without one, the URL given to the constructor.
        /// </summary>
        public bool Login(string apiBase, string user, string password)
        {
            var uri = new Uri(apiBase ?? _baseUrl);
            var client = new GlassHouseClientServiceClient(new ServiceParam(uri.Authority, uri.Segments.Last().Trim('/')), false);
            _profile = client.GetUserInfoByLogin(user, password);
            return _profile?.user?.id != null;
        }

        public string GetUserInfo()
        {
            return _profile.user.id;
        }
    }
}
