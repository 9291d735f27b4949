namespace LanveTro.App.Model
{
    /// <summary>
    /// A device of one brand; KindName is the kind the brand page filters on.
    /// </summary>
    public class Device
    {
        public string Name { get; set; }
        public string BrandCode { get; set; }
        public string KindName { get; set; }
    }
}
