/*
 * Gives typed access to the Translation resources: each property reads the string whose resource
 * name equals the property name, in the current UI culture.
 */
using System.Resources;

namespace LanveTro.App.Translation
{
    /// <summary>
    /// The texts of Translation.resx.
    /// </summary>
    public class Translation
    {
        /// <summary>
        /// ApplicationMode.Name reads through this manager with "ApplicationMode_" plus the mode
        /// key, the names of the three properties below.
        /// </summary>
        public static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(Translation));

        public static string MenuBar => ResourceManager.GetString(nameof(MenuBar));

        public static string ApplicationMode_Production => ResourceManager.GetString(nameof(ApplicationMode_Production));

        public static string ApplicationMode_Test => ResourceManager.GetString(nameof(ApplicationMode_Test));

        public static string ApplicationMode_Development => ResourceManager.GetString(nameof(ApplicationMode_Development));
    }
}
