namespace LanveTro.App.Model
{
    /// <summary>
    /// A notice for the app: a popup is shown once, a persistent one stays until the server drops it.
    /// </summary>
    public class Message
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public bool Popup { get; set; }
        public bool Persistent { get; set; }
    }
}
