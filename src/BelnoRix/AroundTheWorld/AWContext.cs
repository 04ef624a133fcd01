/*
 * Sets up a StrangeIoC MVCS context. It swaps in signal-based command dispatch and registers
 * table, data and debug-HUD bindings only when it is the first context. It publishes the view's
 * earth controller to other contexts and withdraws that binding on removal. Launch fires the HUD
 * signal from the first context alone.
 */
using strange.extensions.context.api;
using strange.extensions.context.impl;
using strange.extensions.injector.api;
using UnityEngine;
using strange.extensions.command.impl;
using strange.extensions.command.api;
using UnityLibrary.Extensions;

namespace BelnoRix.AroundTheWorld
{
    public class AWContext : MVCSContext
    {
        public AWContext(MonoBehaviour contextView) : base(contextView)
        {
        }

        public AWContext(MonoBehaviour contextView, ContextStartupFlags flags) : base(contextView, flags)
        {
        }

        override protected void addCoreComponents()
        {
            base.addCoreComponents();

            // Remove the old Command Binder, replace with the new synchronous version
            injectionBinder.Unbind<ICommandBinder>();
            // Must come after base.addCoreComponents so the default binder exists to be unbound;
            // binding signal types to commands in mapBindings relies on this replacement.
            injectionBinder.Bind<ICommandBinder>().To<SignalCommandBinder>();
        }

        override protected void mapBindings()
        {
            base.mapBindings();

            // map signals, commands, models and services... but only if is first Context
            if (Context.firstContext == this)
            {
                MainContext.BindTableManager(injectionBinder, commandBinder);
                MainContext.BindAWData(injectionBinder, commandBinder);

                // local commands
                commandBinder.Bind<ShowDebugingHudSignal>().To<ShowDebugingHudCommand>();
            }

            
            // Cross Context Controller Binding
            AWContextView awContextView = this.GetContextViewComponent<AWContextView>();
            if (awContextView != null)
            {
                // Runs in every context, not just the first; when the context view has no
                // AWContextView component, IAWEarthController stays unbound here.
                injectionBinder.Bind<IAWEarthController>().ToValue(awContextView.AwEarthController).CrossContext();
            }           
        }

        public override void OnRemove()
        {
            // Cleared from the cross-context binder before base removal, so other contexts stop
            // resolving this view's controller.
            injectionBinder.CrossContextBinder.Unbind<IAWEarthController>();
            base.OnRemove();
        }

        public override void Launch()
        {
            // ignore launch on additional contexts
            if (this != Context.firstContext)
                return;

            // Show HUD
            ShowDebugingHudSignal showHudSignal = injectionBinder.GetInstance<ShowDebugingHudSignal>();
            // The signal's command is bound only in the first context's mapBindings, matching the
            // guard above.
            if (showHudSignal != null)
                showHudSignal.Dispatch();
        }
    }
}
