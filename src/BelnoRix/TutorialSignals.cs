/*
 * Declares the tutorial signals and commands for StrangeIoC. SimpleTutorialController listens to
 * StartTutorialSignal and StopTutorialSignal, while the two commands dispatch BindClientStubSignal
 * and BindClientSignal respectively when those signals are injected.
 */
namespace BelnoRix
{
    using strange.extensions.signal.impl;
    using strange.extensions.command.impl;
    using UnityEngine;


    public class StartTutorialSignal : Signal { }


    public class StopTutorialSignal : Signal { }


    public class FinishTutorialRaceSignal : Signal { }


    public class StartTutorialCommand : Command 
    {
        [Inject]
        public BindClientStubSignal BindClientStubSignal { get; set; }


        public override void Execute()
        {
            // Skips the dispatch when the signal was not injected.
            if (BindClientStubSignal != null)
                BindClientStubSignal.Dispatch();
        }
    }

    
    public class StopTutorialCommand : Command
    {
        [Inject]
        public BindClientSignal BindClientSignal { get; set; }


        public override void Execute()
        {
            if (BindClientSignal != null)
                BindClientSignal.Dispatch();
        }
    }
}
