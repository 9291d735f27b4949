/*
 * Integer codes for a product's assortment status, zero meaning regular.
 */
namespace LanveTro.App.Model
{
    public static class ProductStatus
    {
        public const int Regular = 0;
        public const int NonAssortment = 1;
        public const int DiscontinuedBySupplier = 2;
    }
}
