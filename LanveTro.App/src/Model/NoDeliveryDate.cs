using System;

namespace LanveTro.App.Model
{
    /// <summary>
    /// A date in the delivery calendar; DeliveryDate false means nothing is delivered on it.
    /// </summary>
    public class NoDeliveryDate
    {
        public DateTime Date { get; set; }
        public bool DeliveryDate { get; set; }
    }
}
