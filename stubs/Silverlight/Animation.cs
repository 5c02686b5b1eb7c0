// Stand-in for Silverlight's System.Windows.Media.Animation namespace: storyboards that the host's
// frame clock advances. Their DoubleAnimations set their target's property, and Completed is raised
// when a storyboard ends.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Markup;
using Silverlight.StandIn;

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
        public TimeSpan? BeginTime { get; set; } = TimeSpan.Zero;
        public Duration Duration { get; set; } = Duration.Automatic;

        public event EventHandler Completed;

        /// <summary>
        /// The time this timeline runs once it begins.
        /// </summary>
        internal virtual double NaturalMilliseconds
        {
            // An animation without a duration runs one second, as in Silverlight.
            get { return Duration.HasTimeSpan ? Duration.TimeSpan.TotalMilliseconds : 1000; }
        }

        internal double BeginMilliseconds { get { return BeginTime.HasValue ? BeginTime.Value.TotalMilliseconds : 0; } }

        internal void RaiseCompleted() { if (Completed != null) { Completed(this, EventArgs.Empty); } }
    }

    public class DoubleAnimation : Timeline
    {
        private double _from;

        public double? From { get; set; }
        public double? To { get; set; }

        /// <summary>
        /// Takes its starting value: From, else the target's value when the storyboard begins.
        /// </summary>
        internal void Start(Storyboard owner)
        {
            _from = From ?? Convert.ToDouble(PropertyTarget.Get(owner.ResolveTarget(this), Storyboard.GetTargetProperty(this).Path));
        }

        /// <summary>
        /// Sets the target's value at the given time since the storyboard began.
        /// </summary>
        internal void Apply(Storyboard owner, double elapsed)
        {
            double local = elapsed - BeginMilliseconds;
            if (local < 0) { return; }
            double duration = NaturalMilliseconds;
            double progress = duration <= 0 ? 1 : Math.Min(1, local / duration);
            double to = To ?? _from;
            PropertyTarget.Set(owner.ResolveTarget(this), Storyboard.GetTargetProperty(this).Path, _from + (to - _from) * progress);
        }
    }

    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        private double _elapsed;

        public Storyboard() { Children = new List<Timeline>(); }

        public List<Timeline> Children { get; private set; }

        /// <summary>
        /// The component whose XAML named this storyboard's targets.
        /// </summary>
        internal FrameworkElement NameScopeOwner { get; set; }

        internal bool IsRunning { get; private set; }

        /// <summary>
        /// The frame in whose clock step this storyboard began, so that step leaves it alone.
        /// </summary>
        internal int BeganInFrame { get; set; } = -1;

        internal override double NaturalMilliseconds
        {
            get
            {
                if (Duration.HasTimeSpan) { return Duration.TimeSpan.TotalMilliseconds; }
                double end = 0;
                foreach (Timeline child in Children) { end = Math.Max(end, child.BeginMilliseconds + child.NaturalMilliseconds); }
                return end;
            }
        }

        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.SetAttached("Storyboard.Target", target); }
        public static void SetTargetName(Timeline element, string name) { element.SetAttached("Storyboard.TargetName", name); }
        public static string GetTargetName(Timeline element) { return (string)element.GetAttached("Storyboard.TargetName", null); }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.SetAttached("Storyboard.TargetProperty", path); }
        public static PropertyPath GetTargetProperty(Timeline element) { return (PropertyPath)element.GetAttached("Storyboard.TargetProperty", null); }

        /// <summary>
        /// Starts from the beginning; the frame clock advances it from the next frame.
        /// </summary>
        public void Begin()
        {
            _elapsed = 0;
            IsRunning = true;
            foreach (Timeline child in Children)
            {
                if (child is DoubleAnimation) { ((DoubleAnimation)child).Start(this); }
            }
            Plugin.Started(this);
        }

        public void Stop() { IsRunning = false; }

        internal DependencyObject ResolveTarget(Timeline child)
        {
            DependencyObject target = (DependencyObject)child.GetAttached("Storyboard.Target", null);
            if (target != null) { return target; }
            string name = GetTargetName(child);
            object found = NameScopeOwner == null ? null : NameScopeOwner.FindName(name);
            if (found == null) { throw new InvalidOperationException("Cannot resolve TargetName " + name + "."); }
            return (DependencyObject)found;
        }

        /// <summary>
        /// Moves time on by one frame; at the end the final values are set and Completed raised.
        /// </summary>
        internal void Advance(double milliseconds)
        {
            if (!IsRunning) { return; }
            _elapsed += milliseconds;
            double local = _elapsed - BeginMilliseconds;
            if (local < 0) { return; }
            double end = NaturalMilliseconds;
            foreach (Timeline child in Children)
            {
                if (child is DoubleAnimation) { ((DoubleAnimation)child).Apply(this, Math.Min(local, end)); }
            }
            if (local >= end)
            {
                IsRunning = false;
                RaiseCompleted();
            }
        }
    }

    /// <summary>
    /// Reads and writes the property that a path such as "(UIElement.Opacity)" or "(Canvas.Left)"
    /// names on a target.
    /// </summary>
    internal static class PropertyTarget
    {
        internal static object Get(object target, string path)
        {
            string name = Name(path);
            if (name.StartsWith("Canvas.", StringComparison.Ordinal))
            {
                return ((DependencyObject)target).GetAttached(name, 0.0);
            }
            return target.GetType().GetProperty(name).GetValue(target);
        }

        internal static void Set(object target, string path, double value)
        {
            string name = Name(path);
            if (name.StartsWith("Canvas.", StringComparison.Ordinal))
            {
                ((DependencyObject)target).SetAttached(name, value);
                return;
            }
            target.GetType().GetProperty(name).SetValue(target, value);
        }

        private static string Name(string path)
        {
            string name = path.Trim('(', ')');
            int dot = name.IndexOf('.');
            return dot < 0 || name.StartsWith("Canvas.", StringComparison.Ordinal) ? name : name.Substring(dot + 1);
        }
    }
}
