// Stand-in for the game's own assembly (namespace Nick), which no registry serves: a plain model of a
// match, with only the members the plug-in calls and what a host needs to drive them. The six
// methods the plug-in patches are kept from inlining, so that their patches are reached.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Nick
{
    public class GameInstance
    {
        public SFXHandler sfxhandler = new SFXHandler();
        public int NextFrameIndex;
        public GameAgent[] players = new GameAgent[4];
        // The stage is a plain rectangle between these two corners.
        public Vector2 stageMin;
        public Vector2 stageMax;

        public bool GetAgentFromPlayerIndex(int index, out GameAgent agent)
        {
            agent = players[index];
            return agent != null;
        }
    }

    /// <summary>
    /// Prints and keeps the name and frame of each sound played.
    /// </summary>
    public class SFXHandler
    {
        private readonly List<string> names = new List<string>();
        public readonly List<(string name, int frame)> played = new List<(string name, int frame)>();

        public int GetSFXId(string name)
        {
            if (!names.Contains(name))
            {
                names.Add(name);
            }
            return names.IndexOf(name);
        }

        public void PlaySFX(int id, int frame)
        {
            played.Add((names[id], frame));
            Console.WriteLine($"sound {names[id]} at frame {frame}");
        }
    }

    public class GameAgentStateMachine
    {
        public int CurrentStateId;
    }

    public class GameAgent : MonoBehaviour
    {
        private GameAgentStateMachine statemachine = new GameAgentStateMachine();
        public float move_dt = 1f;
        public GameAgentControls controls;
        public GameAgentCPU cpu;

        public void SetState(int stateId)
        {
            statemachine.CurrentStateId = stateId;
        }

        public bool TryGetControls(out GameAgentControls controls)
        {
            controls = this.controls;
            return controls != null;
        }

        public bool TryGetCPU(out GameAgentCPU cpu)
        {
            cpu = this.cpu;
            return cpu != null;
        }
    }

    public class GameAgentCombat
    {
        public class CombatMessage
        {
            public int hurts;
        }

        public GameAgent agent;
        public GameInstance context;

        // The game's own handling of the hit is not modelled.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TakeCombatMessage(CombatMessage msg)
        {
        }
    }

    public class GameAgentJumps
    {
        public Vector2 JumpVel;
    }

    public struct Quadrangle
    {
        public Vector2 top;
        public Vector2 bottom;
        public Vector2 left;
        public Vector2 right;
    }

    public class MovementState
    {
        public Quadrangle currentQuad;
    }

    public class GameAgentMovement
    {
        public MovementState MovementState = new MovementState();
    }

    public class StageLine
    {
        public enum WallType
        {
            Up,
            Down,
            Left,
            Right
        }
    }

    public class GameAgentCPU
    {
        public GameInstance context;
        public GameAgent agent;
        public bool IsCPU = true;
        public int skillLevel;
        public GameAgentJumps jumps = new GameAgentJumps();
        public GameAgentMovement movement = new GameAgentMovement();
        public bool launched;
        private bool meGrounded = true;

        public bool Grounded
        {
            get { return meGrounded; }
            set { meGrounded = value; }
        }

        /// <summary>
        /// The frame's decision: the launched approach while launched, else the priority approach,
        /// on the ground or in the air.
        /// </summary>
        public ComputerController.State Decide()
        {
            return launched ? ExecuteLaunchedApproach() : priorityApproach();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ComputerController.State priorityApproach()
        {
            return ExecuteBlankApproach();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ComputerController.State ExecuteLaunchedApproach()
        {
            return ExecuteBlankApproach();
        }

        private ComputerController.State ExecuteBlankApproach()
        {
            return default(ComputerController.State);
        }

        /// <summary>
        /// True when the segment from-to crosses or touches the side of the stage that a body moving
        /// that way meets: moving up meets its bottom side, down its top, right its left and left its
        /// right.
        /// </summary>
        private bool CheckStage(Vector2 from, Vector2 to, StageLine.WallType wallType)
        {
            bool vertical = wallType == StageLine.WallType.Up || wallType == StageLine.WallType.Down;
            bool forward = wallType == StageLine.WallType.Up || wallType == StageLine.WallType.Right;
            Vector2 near = forward ? context.stageMin : context.stageMax;
            float side = vertical ? near.y : near.x;
            float start = vertical ? from.y : from.x;
            float end = vertical ? to.y : to.x;
            if (forward ? start > side || end < side : start < side || end > side)
            {
                return false;
            }
            float t = start == end ? 0f : (side - start) / (end - start);
            Vector2 at = from + (to - from) * t;
            return vertical ? at.x >= context.stageMin.x && at.x <= context.stageMax.x
                            : at.y >= context.stageMin.y && at.y <= context.stageMax.y;
        }
    }

    public struct GameInputState
    {
        public Vector2 stick;
        public bool defend;
        public bool attack;
        public bool strong;
        public bool jump;
    }

    public class GameController
    {
        public string type;
        public Vector2 stick;

        public virtual void PollIntoState(ref GameInputState sis)
        {
            sis = new GameInputState { stick = stick };
        }
    }

    public class ComputerController : GameController
    {
        public struct State
        {
            public Vector2 Joystick;
            public bool Defend;
            public bool Attack;
            public bool Strong;
            public bool Jump;
        }

        // The host hands the controller its CPU.
        public GameAgentCPU cpu;

        public ComputerController(int idx)
        {
        }

        public override void PollIntoState(ref GameInputState sis)
        {
            State state = cpu.Decide();
            sis = new GameInputState { stick = state.Joystick, defend = state.Defend, attack = state.Attack, strong = state.Strong, jump = state.Jump };
        }
    }

    public class GameAgentControls
    {
        public GameController controller;
        public GameInputState input;

        // The game polls the controller into the agent's input once a frame.
        public GameInputState Poll()
        {
            controller.PollIntoState(ref input);
            return input;
        }

        // After a controller is swapped in, it starts from a blank input.
        public void PrepareControls()
        {
            input = default(GameInputState);
        }
    }

    public static class Controllers
    {
        public static readonly List<GameController> connected = new List<GameController>();

        public static void GetControllersMovingStick(ref List<GameController> list)
        {
            foreach (GameController controller in connected)
            {
                if (controller.stick != Vector2.zero)
                {
                    list.Add(controller);
                }
            }
        }
    }

    public class TrainingUI
    {
        private GameInstance context;

        public TrainingUI(GameInstance context)
        {
            this.context = context;
        }

        // The game's own set-up and tear-down of the training menu are not modelled.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Prepare()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DestroyCleanUp()
        {
        }

        /// <summary>
        /// Gives the level to every CPU in the match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCPULevel(int cpulevel)
        {
            for (int index = 0; index < context.players.Length; index++)
            {
                if (context.GetAgentFromPlayerIndex(index, out GameAgent agent) && agent.TryGetCPU(out GameAgentCPU cpu) && cpu.IsCPU)
                {
                    cpu.skillLevel = cpulevel;
                }
            }
        }
    }

    public class GameRandom
    {
        private readonly Random random = new Random();

        public int Select(int n)
        {
            return random.Next(n);
        }
    }
}
