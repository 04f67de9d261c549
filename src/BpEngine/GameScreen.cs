using System;
using System.Collections.Generic;
using System.Linq;

namespace BpEngine
{
    /// <summary>
    /// A screen on the engine's stack. It owns components, loads itself once on its first push,
    /// tells its components when it is pushed and when it exits, updates them, and draws those
    /// with AutoDraw in DrawOrder.
    /// </summary>
    public class GameScreen
    {
        protected List<Component> components = new List<Component>();

        public GameScreen()
        {
        }

        public Engine Engine { get; set; }

        public bool Loaded { get; set; }

        /// <summary>
        /// Total game time at the moment the screen was last pushed.
        /// </summary>
        public TimeSpan TimePointLive { get; set; }

        /// <summary>
        /// Set by Exit, cleared by the next push; the engine takes an exited screen off the stack
        /// once it is on top.
        /// </summary>
        internal bool Exited { get; set; }

        /// <summary>
        /// True from the end of the push until Exit. Components added meanwhile get OnParentPush
        /// straight away.
        /// </summary>
        internal bool Pushed { get; set; }

        /// <summary>
        /// Sets the component's parent, loads it once (at once if the screen has been pushed
        /// before, else on the first push) and calls OnParentAdd; a component added to a screen
        /// that is up also gets OnParentPush.
        /// </summary>
        public void AddComponent(Component c)
        {
            c.Parent = this;
            components.Add(c);

            if (Engine != null)
            {
                c.LoadOnce();
            }

            c.OnParentAdd();

            if (Pushed)
            {
                c.OnParentPush();
            }
        }

        /// <summary>
        /// Calls OnRemove on the component and clears its parent. A component that is not on this
        /// screen is left alone.
        /// </summary>
        public void RemoveComponent(Component c)
        {
            if (components.Remove(c))
            {
                c.OnRemove();
                c.Parent = null;
            }
        }

        public void RemoveAllComponents()
        {
            foreach (Component c in components.ToArray())
            {
                RemoveComponent(c);
            }
        }

        /// <summary>
        /// Called by a component that is done; the screen removes it.
        /// </summary>
        public virtual void ComponentFinished(Component c)
        {
            RemoveComponent(c);
        }

        /// <summary>
        /// Tells the components the screen is leaving and marks it exited, so the engine takes it
        /// off the stack. The components stay on the screen.
        /// </summary>
        public virtual void Exit()
        {
            if (Pushed)
            {
                foreach (Component c in components.ToArray())
                {
                    c.OnParentExit();
                }
            }

            Pushed = false;
            Exited = true;
        }

        public virtual void OnPush()
        {
            foreach (Component c in components.ToArray())
            {
                c.OnParentPush();
            }

            Pushed = true;
        }

        /// <summary>
        /// Updates the components; one that is removed by an earlier one in the same pass is
        /// skipped, one that is added is first updated on the next pass.
        /// </summary>
        public virtual void Update()
        {
            foreach (Component c in components.ToArray())
            {
                if (c.Parent == this)
                {
                    c.Update();
                }
            }
        }

        /// <summary>
        /// Draws the components with AutoDraw, lowest DrawOrder first; equal orders keep the order
        /// they were added in.
        /// </summary>
        public virtual void Draw()
        {
            foreach (Component c in components.Where(c => c.AutoDraw).OrderBy(c => c.DrawOrder).ToArray())
            {
                if (c.Parent == this)
                {
                    c.Draw();
                }
            }
        }

        protected virtual void Load()
        {
        }

        internal void LoadScreen()
        {
            Load();
            Loaded = true;
        }

        internal void LoadComponents()
        {
            foreach (Component c in components.ToArray())
            {
                c.LoadOnce();
            }
        }
    }
}
