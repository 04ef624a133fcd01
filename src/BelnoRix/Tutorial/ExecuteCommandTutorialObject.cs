/*
 * Tutorial object that runs its configured MonoCommand each time it is activated, after the base
 * activation; without a command it only warns in Awake and then activates as a plain object.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;
    using UnityLibrary.Extensions;
    using System;
    using UnityLibrary.Additions;

    public class ExecuteCommandTutorialObject : TutorialObject
    {
        [SerializeField] private MonoCommand command;

        protected override void Awake()
        {
            base.Awake();
            this.Check("command", command != null, LogType.Warning);
        }
        
        public override void Activate(Transform newParent, Action stepFinished)
        {
            base.Activate(newParent, stepFinished);
            if(command != null)
                command.Execute();
        }
    }
}
