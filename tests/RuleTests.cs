/*
 * Tests the training dummy's rules through short simulated matches. Each test sets plugin options,
 * opens or launches a match, steps frames, and checks the dummy's input or the sounds played. The
 * helpers Presses, TechSticks and Sticks turn a setting into a count of presses or a set of
 * distinct stick directions. This lets tests compare outcomes rather than exact frame sequences.
 * Settings are changed in place on the shared plugin, so the order of statements within a test
 * matters.
 */
using Nick;
using NickBetterTrainingMode.Example;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace NickBetterTrainingMode.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, related cases grouped.
    /// </summary>
    public class RuleTests : PluginTest
    {
        [Fact]
        public void EachButtonSpamOption()
        {
            // Each option is measured over two frames. "Jump (Air)" presses once only when the
            // dummy is not grounded, and "None" presses no button at all.
            Assert.Equal(1, Presses("Light", true, input => input.attack));
            Assert.Equal(1, Presses("Jump", true, input => input.jump));
            Assert.Equal(1, Presses("Jump (Air)", false, input => input.jump));
            Assert.Equal(0, Presses("Jump (Air)", true, input => input.jump));
            Assert.Equal(0, Presses("None", true, input => input.attack || input.strong || input.jump));
        }

        [Fact]
        public void RandomDiHasThreeOutcomes()
        {
            TrainingMatch match = Launched(8, new Vector2(0f, 50f), new Vector2(0f, 60f));
            // The set must equal exactly these three sticks, so a missing or extra direction
            // across 60 frames fails.
            Assert.True(Sticks(match).SetEquals(new[] { new Vector2(1f, -1f), Vector2.zero, new Vector2(-1f, 1f) }));
        }

        [Fact]
        public void EachTechType()
        {
            Assert.Equal(new[] { Vector2.zero }, TechSticks("Neutral"));
            Assert.Equal(new[] { Vector2.left }, TechSticks("Left"));
            // Random must reach left, right and neutral within the 60 sampled frames.
            Assert.True(TechSticks("Random").SetEquals(new[] { Vector2.left, Vector2.right, Vector2.zero }));
        }

        [Fact]
        public void NoTechWithTheOptionOffAZeroStepOrNoDiLevel()
        {
            Vector2 above = new Vector2(0f, 3f);
            Vector2 falling = new Vector2(0f, -60f);
            Assert.False(Launched(9, above, falling).Frame().defend);
            // Resting on the stage's top side, not moving.
            GameInputState input = Launched(4, new Vector2(0f, 1f), Vector2.zero).Frame();
            Assert.False(input.defend);
            Assert.Equal(new Vector2(-1f, -1f), input.stick);
            // Repeating the first launch with cpuTechs off shows that this option alone stops the
            // defend, with the stick still at (-1, -1).
            plugin.cpuTechs.Value = false;
            input = Launched(4, above, falling).Frame();
            Assert.False(input.defend);
            Assert.Equal(new Vector2(-1f, -1f), input.stick);
        }

        [Fact]
        public void HumanControlKeepsTheCpuUntilAnotherControllerMoves()
        {
            TrainingMatch match = Open(0);
            match.secondPad.stick = Vector2.zero;
            // Player 0's stick is held over, but never drives the dummy.
            Assert.Equal(Vector2.zero, match.Frame().stick);
            Assert.Equal(Vector2.zero, match.Frame().stick);
            // The dummy's stick is checked on the second frame after the second pad moves.
            match.secondPad.stick = Vector2.up;
            match.Frame();
            Assert.Equal(Vector2.up, match.Frame().stick);
        }

        [Fact]
        public void NoConfirmSoundForOtherHits()
        {
            TrainingMatch match = Open(1);
            match.Hit(94, 0);
            match.Hit(50, 10);
            plugin.comboConfirm.Value = false;
            match.Hit(94, 10);
            plugin.comboConfirm.Value = true;
            // Hit(94, 10) plays nothing with comboConfirm off, nor after DestroyCleanUp, so the
            // played list stays empty across all four hits.
            match.training.DestroyCleanUp();
            match.Hit(94, 10);
            Assert.Empty(match.context.sfxhandler.played);
        }

        private int Presses(string option, bool grounded, Func<GameInputState, bool> button)
        {
            plugin.buttonSpam.Value = option;
            TrainingMatch match = Open(3);
            match.cpu.Grounded = grounded;
            // Counts the frames, out of two stepped, on which the chosen button is down, so the
            // result is 0, 1 or 2.
            return Enumerable.Range(0, 2).Count(frame => button(match.Frame()));
        }

        private HashSet<Vector2> TechSticks(string techType)
        {
            plugin.techType.Value = techType;
            TrainingMatch match = Launched(4, new Vector2(0f, 3f), new Vector2(0f, -60f));
            // Asserts a defend on the first frame, so a type that never techs fails here instead
            // of returning sticks.
            Assert.True(match.Frame().defend);
            return Sticks(match);
        }

        // The distinct sticks of 60 frames.
        private static HashSet<Vector2> Sticks(TrainingMatch match)
        {
            // Each Frame call advances the match, and the set drops order and repeats.
            return new HashSet<Vector2>(Enumerable.Range(0, 60).Select(frame => match.Frame().stick));
        }
    }
}
