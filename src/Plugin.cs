/*
 * Loads the mod: the first instance becomes the shared instance, binds four options read by the
 * patches, reloads configuration whenever a setting changes and applies every Harmony patch in the
 * assembly. Static log helpers route messages through that instance's logger.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using System;
using System.Reflection;
using UnityEngine;
using HarmonyLib;

namespace NickBetterTrainingMode
{
    [BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set by the first Awake; the patches and log helpers reach configuration and logging
        /// through it, so Awake must have run first.
        /// </summary>
        internal static Plugin Instance;

        internal ConfigEntry<bool> cpuTechs;
        internal ConfigEntry<bool> comboConfirm;
        internal ConfigEntry<string> techType;
        internal ConfigEntry<string> buttonSpam;

        private void Awake()
        {
            Logger.LogDebug($"Plugin {PluginInfo.PLUGIN_NAME} is loaded!");
            // A second copy destroys itself before binding config or patching, so patches are
            // applied once.
            if (!Instance)
            {
                Instance = this;
            }
            else
            {
                DestroyImmediate(this);
                return;
            }

            cpuTechs = Config.Bind("Options", "CPU always techs",
                                               true);
            comboConfirm = Config.Bind("Options", "Sound effect plays when enemy is hit during hitstun",
                                                   true);
            // techType and buttonSpam are compared as exact strings in the patches, so values
            // outside the listed options press no direction or button.
            techType = Config.Bind("Options", "CPU tech type",
                                                 "Random",
                                                 "Pick which way the CPU techs if CPU always techs is turned on. Options are: Neutral, Left, Right, and Random");
            buttonSpam = Config.Bind("Options", "Button spam on level 3",
                                                  "Strong",
                                                  "Choose which button to spam when the CPU is level 3. The options are: Strong, Light, Jump, Jump (Air), None");
            Config.SettingChanged += OnConfigSettingChanged;
            // Patching comes last so the config entries exist before any patch can read them.
            new Harmony(PluginInfo.PLUGIN_GUID).PatchAll(Assembly.GetExecutingAssembly());
        }

        private static void OnConfigSettingChanged(object sender, EventArgs args)
        {
            LogDebug($"{PluginInfo.PLUGIN_NAME} OnConfigSettingChanged");

            Instance?.Config?.Reload();
        }

        internal static void LogDebug(string message)
        {
            Instance.Log(message, LogLevel.Debug);
        }

        internal static void LogInfo(string message)
        {
            Instance.Log(message, LogLevel.Info);
        }

        internal static void LogWarning(string message)
        {
            Instance.Log(message, LogLevel.Warning);
        }

        internal static void LogError(string message)
        {
            Instance.Log(message, LogLevel.Error);
        }

        private void Log(string message, LogLevel logLevel)
        {
            Logger.Log(logLevel, message);
        }
    }
}
