/*
 * Contract that fetches the no-delivery dates within a range from one date until another.
 */
using LanveTro.App.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanveTro.App.Services
{
    public interface INoDeliveryDatesService
    {
        Task<List<NoDeliveryDate>> GetAsync(DateTime from, DateTime until);
    }

}
