using NickBetterTrainingMode.Example;
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The tests share one loaded Plugin and the patches' static flags.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NickBetterTrainingMode.Tests
{
    /// <summary>
    /// Loads the plug-in once, with no config file yet, as the loader does, and puts the options
    /// back to their defaults after each test.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        protected static readonly string ConfigPath = Path.Combine("BepInEx", "config", "zalnora.nick_better_training_mod.cfg");

        private static readonly Lazy<Plugin> loaded = new Lazy<Plugin>(() =>
        {
            if (Directory.Exists("BepInEx"))
            {
                Directory.Delete("BepInEx", true);
            }
            return TrainingMatch.LoadPlugin();
        });

        protected readonly Plugin plugin = loaded.Value;

        /// <summary>
        /// Opens training on a match with the dummy at the level.
        /// </summary>
        protected static TrainingMatch Open(int level)
        {
            TrainingMatch match = new TrainingMatch(level);
            match.training.Prepare();
            return match;
        }

        /// <summary>
        /// Opens training with the dummy launched, its body centred at the point and moving at the
        /// velocity, on a stage from (-10, -5) to (10, 0).
        /// </summary>
        protected static TrainingMatch Launched(int level, Vector2 centre, Vector2 velocity)
        {
            TrainingMatch match = Open(level);
            match.cpu.Grounded = false;
            match.cpu.launched = true;
            match.cpu.jumps.JumpVel = velocity;
            match.PlaceBody(centre);
            return match;
        }

        public void Dispose()
        {
            plugin.cpuTechs.Value = true;
            plugin.comboConfirm.Value = true;
            plugin.techType.Value = "Random";
            plugin.buttonSpam.Value = "Strong";
        }
    }
}
