namespace Dormeto.Services
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Dormeto.Models;

    /// <summary>
    /// Reads the sensors from the server on the PC.
    /// </summary>
    public interface IRestService
    {
        Task<IEnumerable<Item>> GetItemsAsync(string ipAddress, string port);
    }
}
