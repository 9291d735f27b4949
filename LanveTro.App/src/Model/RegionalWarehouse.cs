/*
 * A service counter as the server sends it, with contact details, coordinates and flags for
 * showing stock and distance.
 */
using Xamarin.Essentials;

namespace LanveTro.App.Model
{
    /// <summary>
    /// A service counter; Stock is the stock of one article when the list was asked for an article.
    /// </summary>
    public class RegionalWarehouse
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string PhoneNumber { get; set; }
        public string WeekendServiceNumber { get; set; }
        public string EmailAddress { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Stock { get; set; }
        public bool ShowStock { get; set; }
        public bool ShowDistance { get; set; }
        public double? DistanceInKilometers { get; set; }

        /// <summary>
        /// Sets DistanceInKilometers from the given position to this counter's coordinates as
        /// Xamarin.Essentials computes it; until this runs the distance stays null.
        /// </summary>
        public void CalculateAndSetDistance(LatLng position)
        {
            DistanceInKilometers = Location.CalculateDistance(position.Latitude, position.Longitude, Latitude, Longitude, DistanceUnits.Kilometers);
        }
    }
}
