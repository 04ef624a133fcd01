/*
 * Four race contexts, one per race kind, override mapBindings in the same way: each looks up its
 * matching typed context view and, when found, passes that view's race and runner controllers to
 * the generic MapBindings of RaceContextBase with the concrete controller types. When the lookup
 * yields null, each falls back to the base MapBindings. Only the trotting context adds an extra
 * binding, for its camera controller.
 */
using Facebook.Unity;
using BelnoRix;
using strange.extensions.context.api;
using strange.extensions.context.impl;
using UnityEngine;
using UnityLibrary.Extensions;

namespace Assets.Scripts.MVCS
{
    public class GreyhoundRaceContext : RaceContextBase
    {
        /// <summary>
        /// Both constructors forward unchanged to RaceContextBase; the flags overload lets the
        /// caller choose the ContextStartupFlags.
        /// </summary>
        public GreyhoundRaceContext(RaceContextViewBase contextView) : base(contextView)
        {
        }

        public GreyhoundRaceContext(RaceContextViewBase contextView, ContextStartupFlags flags) : base(contextView, flags)
        {
        }

        protected override void mapBindings()
        {
            // A null result means the context view has no GreyhoundRaceContextView, which sends
            // control to the base mapping instead.
            var contextView = this.GetContextViewComponent<GreyhoundRaceContextView>();
            if (contextView != null)
            {
                // The type arguments fix which controller types are bound, and the view's two
                // instances supply the values.
                MapBindings<GreyhoundRaceController, GreyhoundRunnerController>(contextView.RaceController, contextView.RunnerController);
            }
            else
            {
                base.MapBindings();
            }
        }
    }

    public class HorseRaceContext : RaceContextBase
    {
        public HorseRaceContext(RaceContextViewBase contextView) : base(contextView)
        {
        }

        public HorseRaceContext(RaceContextViewBase contextView, ContextStartupFlags flags) : base(contextView, flags)
        {
        }

        protected override void mapBindings()
        {
            var contextView = this.GetContextViewComponent<HorseRaceContextView>();
            if (contextView != null)
            {
                MapBindings<HorseRaceController, HorseRunnerController>(contextView.RaceController, contextView.RunnerController);
            }
            else
            {
                base.MapBindings();
            }
        }
    }

    public class JumpsRaceContext : RaceContextBase
    {
        public JumpsRaceContext(RaceContextViewBase contextView) : base(contextView)
        {
        }

        public JumpsRaceContext(RaceContextViewBase contextView, ContextStartupFlags flags) : base(contextView, flags)
        {
        }

        protected override void mapBindings()
        {
            var contextView = this.GetContextViewComponent<JumpsRaceContextView>();
            if (contextView != null)
            {
                MapBindings<JumpsRaceController, JumpsRunnerController>(contextView.RaceController, contextView.RunnerController);
            }
            else
            {
                base.MapBindings();
            }
        }
    }

    public class TrottingRaceContext : RaceContextBase
    {
        public TrottingRaceContext(RaceContextViewBase contextView) : base(contextView)
        {
        }

        public TrottingRaceContext(RaceContextViewBase contextView, ContextStartupFlags flags) : base(contextView, flags)
        {
        }

        protected override void mapBindings()
        {
            var contextView = this.GetContextViewComponent<TrottingRaceContextView>();
            if (contextView != null)
            {
                // Bound as a value, so every injection of CameraController in this context
                // receives the view's MainCameraController instance; the other three contexts do
                // not bind it.
                injectionBinder.Bind<CameraController>().ToValue(contextView.MainCameraController);
                MapBindings<TrottingRaceController, TrottingRunnerController>(contextView.RaceController, contextView.RunnerController);
            }
            else
            {
                // Without a TrottingRaceContextView, neither the camera nor the trotting
                // controllers are bound here.
                base.MapBindings();
            }
        }
    }
}
