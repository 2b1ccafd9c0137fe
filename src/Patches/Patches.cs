/*
 * Harmony patches that turn the training menu's CPU level into dummy behaviours. The Prepare and
 * DestroyCleanUp postfixes switch training on or off and clear the shared static flags. The
 * SetCPULevel prefix maps level 0 and levels 2 to 8 to human control, guard, button spam or a
 * forced DI direction, then passes levels 2 to 8 on as 0. The CPU prefixes read those flags on
 * each call: priorityApproach forces guarding or alternating presses and wraps the controller for
 * human control, and ExecuteLaunchedApproach replaces launched input with a tech or DI direction.
 * A combat prefix plays a sound cue on certain hits.
 */
using HarmonyLib;
using Nick;
using System;
using UnityEngine;
using NickBetterTrainingMode.Utils;

namespace NickBetterTrainingMode.Patches
{
    [HarmonyPatch(typeof(GameAgentCombat), "TakeCombatMessage")]
    class GameAgentCombat_TakeCombatMessage
    {
        /// <summary>
        /// Set true by the Prepare postfix and false by DestroyCleanUp, so the hit sound only plays
        /// while the training UI exists.
        /// </summary>
        public static bool isTraining = false;

        public static GameRandom random = new GameRandom();

        /// <summary>
        /// Runs before every combat message; it never alters the message and always lets the
        /// original run.
        /// </summary>
        static bool Prefix(GameAgentCombat.CombatMessage msg, ref GameAgentCombat __instance, GameAgent ___agent, GameInstance ___context)
        {
            if (isTraining && Plugin.Instance.comboConfirm.Value)
            {
                // The state machine is a private field of the agent, read through reflection on
                // each message.
                GameAgentStateMachine statemachine = ___agent.GetPrivateField<GameAgentStateMachine>("statemachine");
                int currentStateId = statemachine.CurrentStateId;
                if (msg.hurts > 0)
                {
                    // Only hurting messages that arrive while the agent is in state 94 or 241
                    // trigger the cue.
                    if (currentStateId == 94 || currentStateId == 241)
                    {
                        // The sound is scheduled one frame before NextFrameIndex.
                        ___context.sfxhandler.PlaySFX(___context.sfxhandler.GetSFXId("redirect"), ___context.NextFrameIndex - 1);
                    }
                }
            }
            return true; // run original method
        }
    }

    [HarmonyPatch(typeof(GameAgentCPU), "ExecuteLaunchedApproach")]
    class GameAgentCPU_ExecuteLaunchedApproach
    {
        // randomizer
        public static GameRandom random = new GameRandom();

        /// <summary>
        /// With a forced DI level and techs enabled, stage contact is checked first; if none is in
        /// reach, the DI direction is built instead. With no forced DI the original approach runs.
        /// </summary>
        static bool Prefix(ref ComputerController.State __result, ref GameAgentCPU __instance, GameAgentJumps ___jumps, GameAgent ___agent, GameAgentMovement ___movement)
        {
            ComputerController.State state = default(ComputerController.State);
            if (TrainingUI_SetCPULevel.forcedDi != TrainingUI_SetCPULevel.ForcedDi.None && Plugin.Instance.cpuTechs.Value)
            {
                bool willHitStage = false;
                // Estimates one step of movement as jump velocity times 1/60, times 3, times
                // move_dt; for example JumpVel (0, 20) with move_dt 1 gives (0, 1).
                Vector2 jumpVelFrame = ___jumps.JumpVel * (1f / 60f) * 3f * ___agent.move_dt;
                Quadrangle curQuad = ___movement.MovementState.currentQuad;
                // A zero step can't reach any stage line, so willHitStage stays false and plain DI
                // is used.
                if (jumpVelFrame != Vector2.zero)
                {
                    // Each edge of the current quad is tested only in the direction it moves: top
                    // when rising, bottom when falling, right when moving right, left when moving
                    // left; a y of 0 tests both top and bottom.
                    if (jumpVelFrame.y >= 0f &&
                        (bool)__instance.InvokeMethod("CheckStage", curQuad.top, curQuad.top + jumpVelFrame, StageLine.WallType.Up))
                    {
                        willHitStage = true;
                    }
                    if (jumpVelFrame.y <= 0f &&
                        (bool)__instance.InvokeMethod("CheckStage", curQuad.bottom, curQuad.bottom + jumpVelFrame, StageLine.WallType.Down))
                    {
                        willHitStage = true;
                    }
                    if (jumpVelFrame.x >= 0f &&
                        (bool)__instance.InvokeMethod("CheckStage", curQuad.right, curQuad.right + jumpVelFrame, StageLine.WallType.Right))
                    {
                        willHitStage = true;
                    }
                    if (jumpVelFrame.x <= 0f &&
                        (bool)__instance.InvokeMethod("CheckStage", curQuad.left, curQuad.left + jumpVelFrame, StageLine.WallType.Left))
                    {
                        willHitStage = true;
                    }
                }
                // Defend is held only when a stage line is in reach of the step.
                state.Defend = willHitStage;
                if (willHitStage)
                {
                    // Neutral or any unrecognised techType leaves the joystick at its default zero
                    // while Defend stays set.
                    if (Plugin.Instance.techType.Value.Equals("Left"))
                    {
                        state.Joystick = Vector2.left;
                    }
                    else if (Plugin.Instance.techType.Value.Equals("Right"))
                    {
                        state.Joystick = Vector2.right;
                    }
                    else if (Plugin.Instance.techType.Value.Equals("Random"))
                    {
                        state.Joystick = Vector2.left;
                        // A Select(3) result of 2 gives neutral, 1 keeps left, and any other
                        // result flips to right.
                        var random = GameAgentCPU_ExecuteLaunchedApproach.random.Select(3);
                        if (random == 2)
                        {
                            state.Joystick = Vector2.zero;
                        } else
                        {
                            state.Joystick = (random == 1) ? state.Joystick : -state.Joystick;
                        }
                    }
                    // Because the original is skipped, __result becomes the CPU's input for this
                    // frame.
                    __result = state;
                    return false; // skip original method
                }
            }
            // Reached when techs are off or no stage line is in reach.
            if (TrainingUI_SetCPULevel.forcedDi != TrainingUI_SetCPULevel.ForcedDi.None)
            {
                state.Joystick = Vector2.left;
                // Horizontal part: left for the two Left variants, right otherwise, including
                // Random.
                state.Joystick = (TrainingUI_SetCPULevel.forcedDi == TrainingUI_SetCPULevel.ForcedDi.DiLeftAndUp ||
                                  TrainingUI_SetCPULevel.forcedDi == TrainingUI_SetCPULevel.ForcedDi.DiLeftAndDown)
                                            ? state.Joystick : -state.Joystick;
                // Vertical part: up for the two Up variants, down otherwise; DiRightAndDown gives
                // (1, -1), not normalised.
                state.Joystick += (TrainingUI_SetCPULevel.forcedDi == TrainingUI_SetCPULevel.ForcedDi.DiLeftAndUp ||
                                  TrainingUI_SetCPULevel.forcedDi == TrainingUI_SetCPULevel.ForcedDi.DiRightAndUp)
                                             ? Vector2.up : -Vector2.up;
                // Random starts from (1, -1) as built above; a result of 2 gives neutral, 1 keeps
                // (1, -1) and any other gives (-1, 1).
                if (TrainingUI_SetCPULevel.forcedDi == TrainingUI_SetCPULevel.ForcedDi.Random)
                {
                    var random = GameAgentCPU_ExecuteLaunchedApproach.random.Select(3);
                    if (random == 2)
                    {
                        state.Joystick = Vector2.zero;
                    }
                    else
                    {
                        state.Joystick = (random == 1) ? state.Joystick : -state.Joystick;
                    }
                }
                __result = state;
                return false; // skip original method
            }
            return true; // run original method
        }
    }

    [HarmonyPatch(typeof(GameAgentCPU), "priorityApproach")]
    class GameAgentCPU_priorityApproach
    {
        /// <summary>
        /// Static, so it is shared by all CPU instances; it starts false, making the first spam
        /// call a release.
        /// </summary>
        static bool isPressed = false;
        /// <summary>
        /// Runs on each CPU approach decision: human-control wrapping first, then forced guard,
        /// then button spam; with neither flag set the original approach runs.
        /// </summary>
        static bool Prefix(ref ComputerController.State __result, ref GameAgentCPU __instance)
        {
            tryGetControls(__instance);
            // When airborne the original runs, since no preset sets forceStrong together with
            // forceGuard.
            if (TrainingUI_SetCPULevel.forceGuard && __instance.GetPrivateField<bool>("meGrounded"))
            {
                // The base state comes from ExecuteBlankApproach, called through reflection, and
                // only Defend is added.
                ComputerController.State state = (ComputerController.State)__instance.InvokeMethod("ExecuteBlankApproach");
                state.Defend = true;
                __result = state;
                return false; // skip original method
            }
            if (TrainingUI_SetCPULevel.forceStrong)
            {
                ComputerController.State state = (ComputerController.State)__instance.InvokeMethod("ExecuteBlankApproach");
                // Neither None nor any unrecognised value sets a button, and Jump (Air) presses
                // nothing while grounded.
                if (Plugin.Instance.buttonSpam.Value.Equals("Strong"))
                {
                    state.Strong = isPressed;
                }
                else if (Plugin.Instance.buttonSpam.Value.Equals("Light"))
                {
                    state.Attack = isPressed;
                }
                else if (Plugin.Instance.buttonSpam.Value.Equals("Jump"))
                {
                    state.Jump = isPressed;
                }
                else if (Plugin.Instance.buttonSpam.Value.Equals("Jump (Air)")
                        && !__instance.GetPrivateField<bool>("meGrounded"))
                {
                    state.Jump = isPressed;
                }
                // Flipped on every spam call, so with Strong the button reads released, pressed,
                // released over three consecutive calls.
                isPressed = !isPressed;
                __result = state;
                return false; // skip original method
            }
            return true; // run original method
        }

        /// <summary>
        /// Runs on every priorityApproach while isHuman is set. The first call wraps the agent's
        /// controller in a HybridController, and each later call attaches a human controller if one
        /// isn't attached yet. If no candidate exists, the next call tries again.
        /// </summary>
        private static void tryGetControls(GameAgentCPU __instance)
        {
            if (TrainingUI_SetCPULevel.isHuman)
            {
                GameInstance context = __instance.context;
                if (__instance.agent.TryGetControls(out GameAgentControls gameAgentControls))
                {
                    // avoid redundant wrapping
                    if (!typeof(HybridController).IsInstanceOfType(gameAgentControls.controller))
                    {
                        Plugin.LogDebug("Creating hybrid controller...");
                        HybridController hybridController = new HybridController(1, gameAgentControls.controller);
                        gameAgentControls.controller = hybridController;
                        gameAgentControls.PrepareControls();
                    }
                    // The cast holds because the controller was either already a HybridController
                    // or was just replaced with one.
                    HybridController hybridControllerToUse = (HybridController)gameAgentControls.controller;
                    if (!hybridControllerToUse.hasHumanController())
                    {
                        context.GetAgentFromPlayerIndex(0, out GameAgent gameAgent);
                        if ((bool)gameAgent && gameAgent.TryGetControls(out GameAgentControls humanGameAgentControls))
                        {
                            System.Collections.Generic.List<GameController> list = new System.Collections.Generic.List<GameController>();
                            // Candidates come from Controllers.GetControllersMovingStick; the
                            // first one that isn't player 0's own controller is attached and the
                            // search stops.
                            Controllers.GetControllersMovingStick(ref list);
                            foreach (GameController item in list)
                            {
                                if (item != humanGameAgentControls.controller)
                                {
                                    Plugin.LogDebug($"Controller set to {item.type}");
                                    hybridControllerToUse.setHumanController(item);
                                    gameAgentControls.PrepareControls();
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(TrainingUI), "DestroyCleanUp")]
    class TrainingUI_DestroyCleanUp
    {
        /// <summary>
        /// Runs after the training UI is torn down and clears every flag, so all CPU prefixes fall
        /// through to the original methods.
        /// </summary>
        static void Postfix(TrainingUI __instance)
        {
            Plugin.LogDebug("TrainingUI_DestroyCleanUp: hooked");
            GameAgentCombat_TakeCombatMessage.isTraining = false;
            TrainingUI_SetCPULevel.resetState();
        }
    }

    [HarmonyPatch(typeof(TrainingUI), "Prepare")]
    class TrainingUI_Prepare
    {
        /// <summary>
        /// Turns training on and replays the dummy's current skill level through SetCPULevel, so
        /// the prefix below sets the matching flags.
        /// </summary>
        static void Postfix(TrainingUI __instance)
        {
            GameAgentCombat_TakeCombatMessage.isTraining = true;
            TrainingUI_SetCPULevel.resetState();
            Plugin.LogDebug("TrainingUI_Prepare: hooked");
            GameInstance context = __instance.GetPrivateField<GameInstance>("context");
            int skillLevel = 0;
            // Scans player indexes 0 to 3; with several CPU agents the last one found wins, and
            // with none skillLevel stays 0, which the prefix treats as human control.
            for (int index = 0; index < 4; index++)
            {
                GameAgent gameAgent;
                if (context.GetAgentFromPlayerIndex(index, out gameAgent) &&
                    gameAgent.TryGetCPU(out GameAgentCPU gameAgentCPU) &&
                    gameAgentCPU.IsCPU)
                {
                    skillLevel = gameAgentCPU.skillLevel;
                }
            }
            __instance.InvokeMethod("SetCPULevel", skillLevel);
        }
    }

    [HarmonyPatch(typeof(TrainingUI), "SetCPULevel")]
    class TrainingUI_SetCPULevel
    {
        // constants
        private const int MIN_OVERRIDE_LEVEL = 2;
        private const int MAX_OVERRIDE_LEVEL = 8;

        /// <summary>
        /// None means no forced direction; each other value picks the stick direction a launched
        /// CPU holds.
        /// </summary>
        public enum ForcedDi
        {
            None,
            DiLeftAndUp,
            DiRightAndDown,
            DiLeftAndDown,
            DiRightAndUp,
            Random
        }

        /// <summary>
        /// Shared flags read by the CPU and controller patches; only resetState and the prefix
        /// below write them.
        /// </summary>
        public static bool isHuman;
        public static bool forceGuard;
        public static bool forceStrong;
        public static ForcedDi forcedDi;

        public static void resetState()
        {
            forcedDi = ForcedDi.None;
            forceGuard = false;
            forceStrong = false;
            isHuman = false;
        }
        // presets
        static bool Prefix(ref int cpulevel, TrainingUI __instance)
        {
            resetState();
            Plugin.LogDebug($"TrainingUI_SetCPULevel: {cpulevel}");
            switch (cpulevel)
            {
                case 0:
                    Plugin.LogDebug("Human control enabled.");
                    isHuman = true;
                    break;
                case 2:
                    forcedDi = ForcedDi.None;
                    forceGuard = true;
                    break;
                case 3:
                    forcedDi = ForcedDi.None;
                    forceStrong = true;
                    break;
                case 4:
                    forcedDi = ForcedDi.DiLeftAndDown;
                    break;
                case 5:
                    forcedDi = ForcedDi.DiLeftAndUp;
                    break;
                case 6:
                    forcedDi = ForcedDi.DiRightAndDown;
                    break;
                case 7:
                    forcedDi = ForcedDi.DiRightAndUp;
                    break;
                case 8:
                    forcedDi = ForcedDi.Random;
                    break;
                default:
                    break;
            }
            // For example, level 5 sets DiLeftAndUp and the original then receives 0.
            if (cpulevel >= MIN_OVERRIDE_LEVEL && cpulevel <= MAX_OVERRIDE_LEVEL)
            {
                Plugin.LogDebug("Overriding level...");
                cpulevel = 0;
            }
            Plugin.LogDebug($"TrainingUI_SetCPULevel: {cpulevel}");
            return true;
        }
    }
}
