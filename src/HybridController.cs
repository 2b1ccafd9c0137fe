/*
 * Routes a training dummy's input polls either to an attached human controller or to the wrapped
 * CPU controller, choosing on each poll from the isHuman flag set by the CPU level patch.
 */
using Nick;

namespace NickBetterTrainingMode
{
    class HybridController : ComputerController
    {

        private GameController humanController;
        private GameController cpuController;

        public HybridController(int idx, GameController cpuController) : base(idx)
        {
            this.cpuController = cpuController;
        }

        public override void PollIntoState(ref GameInputState sis)
        {
            // Falls back to the CPU while no human controller is attached, so the dummy still gets
            // input.
            if (Patches.TrainingUI_SetCPULevel.isHuman && humanController != null)
            {
                humanController.PollIntoState(ref sis);
            }
            else
            {
                cpuController.PollIntoState(ref sis);
            }
        }

        public void setHumanController(GameController humanController)
        {
            this.humanController = humanController;
        }

        public bool hasHumanController()
        {
            return this.humanController != null;
        }
    }
}
