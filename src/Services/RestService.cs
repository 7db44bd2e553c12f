using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Xamarin.Forms;

using Dormeto.Models;

[assembly: Dependency(typeof(Dormeto.Services.RestService))]
namespace Dormeto.Services
{
    /// <summary>
    /// Reads the sensors as JSON from the server on the PC.
    /// </summary>
    public class RestService : IRestService
    {
        readonly HttpClient client = new HttpClient();

        public async Task<IEnumerable<Item>> GetItemsAsync(string ipAddress, string port)
        {
            var json = await client.GetStringAsync($"http://{ipAddress}:{port}/");
            return JsonConvert.DeserializeObject<List<Item>>(json);
        }
    }
}
