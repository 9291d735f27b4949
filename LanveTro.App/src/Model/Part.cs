namespace LanveTro.App.Model
{
    /// <summary>
    /// A section of a device; only some parts have an exploded view.
    /// </summary>
    public class Part
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public bool HasExplodedView { get; set; }
    }
}
