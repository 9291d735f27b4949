namespace LanveTro.App.Model
{
    /// <summary>
    /// Where an article is used: its position PartNumber in part PartCode of a brand's device.
    /// </summary>
    public class DevicePartArticle
    {
        public Article Article { get; set; }
        public string ArticleNumber { get; set; }
        public string BrandCode { get; set; }
        public string DeviceName { get; set; }
        public string DevicePart { get; set; }
        public string PartCode { get; set; }
        public string PartNumber { get; set; }
    }
}
