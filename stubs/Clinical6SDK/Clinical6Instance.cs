/*
 * Stand-in for the client SDK: the signed-in session. Every instance shares the signed-in user;
 * resources are read and written by their type and id (/v3/<type>/<id>).
 */
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Clinical6SDK.Helpers;
using Clinical6SDK.Services;
using Clinical6SDK.Services.Requests;
using Newtonsoft.Json.Linq;

namespace Clinical6SDK
{
    public interface IClinical6Instance
    {
        User User { get; set; }

        Task<User> GetProfile();

        Task<T> Get<T>(T model, Options options = null);

        Task<T> GetChildren<T>(object parent, string childType, Options options = null);

        Task<T> Update<T>(T model);
    }

    public class Clinical6Instance : JsonApiHttpService, IClinical6Instance
    {
        static User _user;

        public User User { get => _user; set => _user = value; }

        // Reads the signed-in user with its profile and site membership.
        public Task<User> GetProfile() => Send<User>(HttpMethod.Get, $"/v3/mobile_users/{User.Id}", null);
    }
}
