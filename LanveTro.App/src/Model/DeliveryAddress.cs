namespace LanveTro.App.Model
{
    /// <summary>
    /// An address of the debtor; code "001" is the default one.
    /// </summary>
    public class DeliveryAddress
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
    }
}
