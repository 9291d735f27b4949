namespace LanveTro.App.Helpers
{
    /// <summary>
    /// One environment the app can talk to: its service and webshop addresses.
    /// </summary>
    public class ApplicationMode
    {
        public ApplicationMode(ApplicationModeKey key, string serviceUrl, string bridaniaUrl)
        {
            Key = key;
            ServiceUrl = serviceUrl;
            BridaniaUrl = bridaniaUrl;
        }

        public ApplicationModeKey Key { get; }
        public string ServiceUrl { get; }
        public string BridaniaUrl { get; }

        public string Name => Translation.Translation.ResourceManager.GetString($"ApplicationMode_{Key}");
    }
}
