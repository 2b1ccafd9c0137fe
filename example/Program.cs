// The host's part, and no more: loads the plug-in as the BepInEx loader does, then plays a short
// training session on the game stand-in and prints what the dummy does each frame.
// Usage: dotnet run --project example -- <CPU level of the dummy>
using Nick;
using System;
using System.Reflection;
using UnityEngine;

namespace NickBetterTrainingMode.Example
{
    /// <summary>
    /// A training match as the game sets it up: player 0 with its own controller, the dummy in
    /// slot 1 as a CPU, a second connected controller whose stick is held over, and the stage.
    /// </summary>
    public class TrainingMatch
    {
        public readonly GameInstance context = new GameInstance { stageMin = new Vector2(-10f, -5f), stageMax = new Vector2(10f, 0f) };
        public readonly GameController playerPad = new GameController { type = "Pad 1", stick = Vector2.right };
        public readonly GameController secondPad = new GameController { type = "Pad 2", stick = Vector2.left };
        public readonly GameAgent dummy = new GameAgent();
        public readonly GameAgentCPU cpu;
        public readonly TrainingUI training;
        private readonly GameAgentCombat combat;

        public TrainingMatch(int level)
        {
            Controllers.connected.Clear();
            Controllers.connected.Add(playerPad);
            Controllers.connected.Add(secondPad);
            context.players[0] = new GameAgent { controls = new GameAgentControls { controller = playerPad } };
            cpu = new GameAgentCPU { context = context, agent = dummy, skillLevel = level };
            dummy.cpu = cpu;
            dummy.controls = new GameAgentControls { controller = new ComputerController(1) { cpu = cpu } };
            context.players[1] = dummy;
            training = new TrainingUI(context);
            combat = new GameAgentCombat { agent = dummy, context = context };
        }

        /// <summary>
        /// The loader creates the plug-in, and the engine calls its Awake.
        /// </summary>
        public static Plugin LoadPlugin()
        {
            Plugin plugin = new Plugin();
            typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
            return plugin;
        }

        /// <summary>
        /// Places the dummy's body, two units high and one wide, with its centre at the point.
        /// </summary>
        public void PlaceBody(Vector2 centre)
        {
            cpu.movement.MovementState.currentQuad = new Quadrangle
            {
                top = centre + Vector2.up,
                bottom = centre - Vector2.up,
                left = centre + Vector2.left * 0.5f,
                right = centre + Vector2.right * 0.5f
            };
        }

        /// <summary>
        /// Advances a frame and polls the dummy's controller, as the game does.
        /// </summary>
        public GameInputState Frame()
        {
            context.NextFrameIndex++;
            return dummy.controls.Poll();
        }

        public void Hit(int stateId, int hurts)
        {
            Console.WriteLine($"hit for {hurts} in state {stateId}");
            dummy.SetState(stateId);
            combat.TakeCombatMessage(new GameAgentCombat.CombatMessage { hurts = hurts });
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            TrainingMatch.LoadPlugin();
            TrainingMatch match = new TrainingMatch(args.Length > 0 ? int.Parse(args[0]) : 4);
            match.training.Prepare();
            for (int i = 0; i < 3; i++)
            {
                Print(match, "grounded");
            }
            // A short hop.
            match.cpu.Grounded = false;
            for (int i = 0; i < 2; i++)
            {
                Print(match, "in the air");
            }
            // The launch: the body flies at the stage from above and to its left until it meets it.
            match.cpu.launched = true;
            match.cpu.jumps.JumpVel = new Vector2(120f, -120f);
            Vector2 step = match.cpu.jumps.JumpVel * (1f / 60f) * match.dummy.move_dt;
            for (Vector2 centre = new Vector2(-12f, 9f); ; centre += step)
            {
                match.PlaceBody(centre);
                Print(match, "launched");
                if (match.cpu.movement.MovementState.currentQuad.bottom.y <= match.context.stageMax.y)
                {
                    break;
                }
            }
            Console.WriteLine("the body meets the stage and lands");
            match.cpu.launched = false;
            match.cpu.Grounded = true;
            match.Hit(94, 10);
            match.Hit(241, 10);
            match.Hit(50, 10);
            match.Hit(94, 0);
            match.training.DestroyCleanUp();
            Console.WriteLine("training closed");
            Print(match, "grounded");
            match.Hit(94, 10);
        }

        private static void Print(TrainingMatch match, string where)
        {
            GameInputState input = match.Frame();
            Console.WriteLine($"frame {match.context.NextFrameIndex}: {where,-10} stick {input.stick}" +
                              $"{(input.defend ? " Defend" : "")}{(input.attack ? " Attack" : "")}" +
                              $"{(input.strong ? " Strong" : "")}{(input.jump ? " Jump" : "")}");
        }
    }
}
