using BepInEx.Configuration;

namespace BansheeMod.Modules
{
    public static class Config
    {
        /// <summary>
        /// Binds the entry in the plug-in's config file. restartRequired marks entries that are
        /// read only while the character is built.
        /// </summary>
        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, string description, bool restartRequired)
        {
            return BansheePlugin.instance.Config.Bind(section, name, defaultValue, description);
        }
    }
}
