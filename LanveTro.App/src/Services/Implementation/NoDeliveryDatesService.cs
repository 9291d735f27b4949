/*
 * Requests the no-delivery dates between two DateTimes passed as query parameters. Both use the
 * round-trip "O" format, which keeps the fractional seconds and the DateTimeKind offset
 * information.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LanveTro.App.Helpers;
using LanveTro.App.Model;
using LanveTro.App.Security;

namespace LanveTro.App.Services.Implementation
{
    class NoDeliveryDatesService : BaseService, INoDeliveryDatesService
    {
        public NoDeliveryDatesService(HttpClient client, ICredentialStore cs, IConfig config) : base(client, cs, config, "nodeliverydates")
        {
        }

        public async Task<List<NoDeliveryDate>> GetAsync(DateTime from, DateTime until)
            => await GetAsync<List<NoDeliveryDate>>($"?from={from:O}&until={until:O}");
    }
}
