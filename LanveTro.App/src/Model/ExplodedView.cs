using System.Collections.Generic;

namespace LanveTro.App.Model
{
    /// <summary>
    /// The drawing of a part as a base64 png of Width by Height pixels, with a tag per position.
    /// </summary>
    public class ExplodedView
    {
        public string PartCode { get; set; }
        public string Image { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public List<ExplodedViewTag> Tags { get; set; } = new List<ExplodedViewTag>();
    }

    /// <summary>
    /// A circle on the drawing around the position of PartNumber; IsEmpty marks a position without an
    /// article in the assortment.
    /// </summary>
    public class ExplodedViewTag
    {
        public string PartNumber { get; set; }
        public int XPosition { get; set; }
        public int YPosition { get; set; }
        public int Radius { get; set; }
        public bool IsEmpty { get; set; }
    }
}
