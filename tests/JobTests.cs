/*
 * Drives the loaded plug-in through the modelled match and checks what it changes. Most tests open
 * a TrainingMatch through PluginTest's Open or Launched, then poll frames, deliver hits or set
 * levels, and check the dummy's input, CPU levels, the config file or the played sounds. Every
 * test shares one Plugin and the patch classes' static flags. That is why tests run one at a time
 * and Dispose puts the options back after each test.
 */
using HarmonyLib;
using Nick;
using NickBetterTrainingMode.Example;
using NickBetterTrainingMode.Patches;
using NickBetterTrainingMode.Utils;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static NickBetterTrainingMode.Patches.TrainingUI_SetCPULevel;

namespace NickBetterTrainingMode.Tests
{
    /// <summary>
    /// One short test for each job in ../shared/JOBS.md.
    /// </summary>
    public class JobTests : PluginTest
    {
        [Fact]
        public void LoadWritesTheOptionsAndPatchesOnce()
        {
            string config = File.ReadAllText(ConfigPath);
            Assert.Contains("CPU always techs = True", config);
            Assert.Contains("Sound effect plays when enemy is hit during hitstun = True", config);
            Assert.Contains("CPU tech type = Random", config);
            Assert.Contains("Button spam on level 3 = Strong", config);
            MethodBase[] patched = Harmony.GetAllPatchedMethods().ToArray();
            // Six is the number of methods the game model marks NoInlining: TakeCombatMessage,
            // priorityApproach, ExecuteLaunchedApproach, Prepare, DestroyCleanUp and SetCPULevel.
            Assert.Equal(6, patched.Length);

            Plugin second = TrainingMatch.LoadPlugin();

            // The bool conversion of Object is false for a destroyed object. A second load is
            // expected to be destroyed and to bind no options.
            Assert.False(second);
            Assert.Same(plugin, Plugin.Instance);
            Assert.Null(second.cpuTechs);
            Assert.All(patched, method =>
            {
                var info = Harmony.GetPatchInfo(method);
                Assert.Equal(new[] { PluginInfo.PLUGIN_GUID }, info.Owners);
                // Exactly one prefix or postfix per method shows that the second load added no
                // patches.
                Assert.Equal(1, info.Prefixes.Count + info.Postfixes.Count);
            });
        }

        [Fact]
        public void ChangedOptionIsSavedAndReloaded()
        {
            StringWriter log = new StringWriter();
            TextWriter console = Console.Out;
            // ManualLogSource writes to the console, so the log is captured by redirecting
            // Console.Out. The finally block restores it even if the setter throws.
            Console.SetOut(log);
            try
            {
                plugin.buttonSpam.Value = "Light";
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("OnConfigSettingChanged", log.ToString());
            Assert.Contains("Button spam on level 3 = Light", File.ReadAllText(ConfigPath));
            TrainingMatch match = Open(3);
            // Spam presses on alternate frames, so one of two frames in a row must attack. The
            // second Frame runs only when the first did not.
            Assert.True(match.Frame().attack || match.Frame().attack);
        }

        [Fact]
        public void PrepareReappliesTheLastCpusLevelAndCleanUpTurnsAllOff()
        {
            // The flag is set in advance so that Prepare must clear it when it applies level 3
            // from the CPU in slot 3.
            forceGuard = true;
            TrainingMatch match = new TrainingMatch(7);
            GameAgentCPU last = new GameAgentCPU { skillLevel = 3 };
            match.context.players[3] = new GameAgent { cpu = last };

            match.training.Prepare();
            Assert.True(GameAgentCombat_TakeCombatMessage.isTraining);
            Assert.False(forceGuard);
            Assert.True(forceStrong);
            Assert.Equal(ForcedDi.None, forcedDi);

            // With no CPU in the match, level 0 is applied.
            match.cpu.IsCPU = false;
            // With no agent flagged IsCPU, Prepare falls back to level 0, which means human
            // control.
            last.IsCPU = false;
            match.training.Prepare();
            Assert.True(isHuman);

            match.training.DestroyCleanUp();
            Assert.False(GameAgentCombat_TakeCombatMessage.isTraining);
            Assert.False(isHuman);
        }

        [Fact]
        public void SetCPULevelTurnsLevelsIntoPresets()
        {
            // Indexed by level. For example, level 5 maps to DiLeftAndUp.
            ForcedDi[] dis =
            {
                ForcedDi.None, ForcedDi.None, ForcedDi.None, ForcedDi.None, ForcedDi.DiLeftAndDown,
                ForcedDi.DiLeftAndUp, ForcedDi.DiRightAndDown, ForcedDi.DiRightAndUp, ForcedDi.Random, ForcedDi.None
            };
            TrainingMatch match = Open(1);
            for (int level = 0; level <= 9; level++)
            {
                match.training.SetCPULevel(level);
                Assert.Equal(level == 0, isHuman);
                Assert.Equal(level == 2, forceGuard);
                Assert.Equal(level == 3, forceStrong);
                Assert.Equal(dis[level], forcedDi);
                // Levels 2 to 8 become presets and leave the CPU at skill 0, while 0, 1 and 9 pass
                // through unchanged. For example, level 5 leaves skillLevel 0, and level 9 leaves
                // 9.
                Assert.Equal(level >= 2 && level <= 8 ? 0 : level, match.cpu.skillLevel);
            }
        }

        [Fact]
        public void GuardHoldsDefendOnTheGroundOnly()
        {
            TrainingMatch match = Open(2);
            Assert.True(match.Frame().defend);
            match.cpu.Grounded = false;
            Assert.False(match.Frame().defend);
        }

        [Fact]
        public void ButtonSpamPressesOnAlternateFrames()
        {
            TrainingMatch match = Open(3);
            // ToArray runs the lazy Select in order, so the frames are polled 0 to 3. The test
            // does not care which phase starts pressed.
            bool[] pressed = Enumerable.Range(0, 4).Select(frame => match.Frame().strong).ToArray();
            Assert.Equal(new[] { pressed[0], !pressed[0], pressed[0], !pressed[0] }, pressed);
        }

        [Fact]
        public void ForcedDiHoldsTheLevelsDirectionWhileLaunched()
        {
            Vector2[] sticks = { new Vector2(-1f, -1f), new Vector2(-1f, 1f), new Vector2(1f, -1f), new Vector2(1f, 1f) };
            for (int level = 4; level <= 7; level++)
            {
                // Far above the stage and rising: no tech.
                TrainingMatch match = Launched(level, new Vector2(0f, 50f), new Vector2(0f, 60f));
                // The direction for level 4 is at index 0, left and down, the same as
                // DiLeftAndDown in the level table.
                Assert.Equal(sticks[level - 4], match.Frame().stick);
            }
        }

        [Fact]
        public void AlwaysTechDefendsWhenTheStepMeetsTheStage()
        {
            // The tech direction is set to Right, so every approach expects a stick of (1, 0).
            // Dispose sets it back to Random.
            plugin.techType.Value = "Right";
            // At the stage from above, below, its left and its right.
            (Vector2 centre, Vector2 velocity)[] approaches =
            {
                (new Vector2(0f, 3f), new Vector2(0f, -60f)),
                (new Vector2(0f, -8f), new Vector2(0f, 60f)),
                (new Vector2(-12f, -2f), new Vector2(60f, 0f)),
                (new Vector2(12f, -2f), new Vector2(-60f, 0f))
            };
            foreach ((Vector2 centre, Vector2 velocity) in approaches)
            {
                // Each approach opens a fresh match at level 4, so the state left by one case
                // cannot carry into the next.
                GameInputState input = Launched(4, centre, velocity).Frame();
                Assert.True(input.defend);
                Assert.Equal(Vector2.right, input.stick);
            }
        }

        [Fact]
        public void HumanControlTakesAnotherPlayersMovingController()
        {
            TrainingMatch match = Open(0);
            match.Frame();
            GameController wrapped = match.dummy.controls.controller;
            // The first frame swaps a HybridController in for the dummy's ComputerController.
            Assert.IsType<HybridController>(wrapped);
            // Of the connected pads, the second pad is player 0's only other pad whose stick is
            // off centre, so its left stick reaches the dummy.
            Assert.Equal(match.secondPad.stick, match.Frame().stick);
            // Later frames keep the same wrapper rather than wrapping again.
            Assert.Same(wrapped, match.dummy.controls.controller);
            // With human control off, the wrapped CPU is polled again.
            match.training.SetCPULevel(2);
            // Level 2 holds defend on the ground, so seeing defend here proves the wrapped CPU
            // decides again.
            Assert.True(match.Frame().defend);
        }

        [Fact]
        public void HurtingHitInHitstunPlaysTheConfirmSound()
        {
            TrainingMatch match = Open(1);
            match.context.NextFrameIndex = 30;
            match.Hit(94, 10);
            match.Hit(241, 10);
            // Hits in states 94 and 241 each play the sound. It is recorded one frame below
            // NextFrameIndex, at 29 for 30.
            Assert.Equal(new[] { ("redirect", 29), ("redirect", 29) }, match.context.sfxhandler.played);
        }

        [Fact]
        public void ReflectionUtilReachesMembersByName()
        {
            TrainingMatch match = new TrainingMatch(5);
            match.dummy.SetState(94);
            Assert.Equal(94, match.dummy.GetPrivateField<GameAgentStateMachine>("statemachine").CurrentStateId);
            match.training.InvokeMethod("SetCPULevel", 9);
            Assert.Equal(9, match.cpu.skillLevel);
            // Names that match no member throw InvalidOperationException, both for a method and
            // for a field.
            Assert.Throws<InvalidOperationException>(() => match.training.InvokeMethod("SetLevel", 9));
            Assert.Throws<InvalidOperationException>(() => match.dummy.GetPrivateField<int>("state"));
        }
    }
}
