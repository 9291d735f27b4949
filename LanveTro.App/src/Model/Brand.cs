/*
 * A brand's code and name, as the brand list from the server deserializes.
 */
namespace LanveTro.App.Model
{
    public class Brand
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
