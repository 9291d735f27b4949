/*
 * Contract that fetches messages for a given OS id and app version.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LanveTro.App.Model;

namespace LanveTro.App.Services
{
    public interface IMessageService
    {
        Task<IEnumerable<Message>> GetAsync(string osId, string appVersion);
    }
}
