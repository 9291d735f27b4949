// Shared by the plugin replacements below: like the real plugins, their portable half finds the platform half at run time.
using System;
using System.Linq;

namespace Plugin
{
    internal static class PlatformImplementation
    {
        /// <summary>
        /// The platform type's static Current when it has one, else a new instance of it.
        /// </summary>
        public static T Get<T>(string typeName) where T : class
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            if (type == null)
                throw new NotImplementedException(typeName + " is not loaded: the platform part of this plugin is missing.");
            return (T)(type.GetProperty("Current")?.GetValue(null) ?? Activator.CreateInstance(type));
        }
    }
}
