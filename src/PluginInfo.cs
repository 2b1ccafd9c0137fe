/*
 * Identity strings passed to BepInPlugin and used as the Harmony instance id.
 */
namespace NickBetterTrainingMode
{
    internal class PluginInfo
    {
        public const string
            PLUGIN_GUID = "zalnora.nick_better_training_mod",
            PLUGIN_NAME = "NickBetterTrainingModeMod",
            PLUGIN_VERSION = "1.6.0";
    }
}
