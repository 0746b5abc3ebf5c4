// Stand-in for the Blend behaviours library (System.Windows.Interactivity): a behaviour is an
// Animatable that, once added to an element's Interaction.Behaviors, is attached to that element.
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : Animatable
    {
        internal DependencyObject associatedObject;

        internal void Attach(DependencyObject obj)
        {
            associatedObject = obj;
            OnAttached();
        }

        /// <summary>
        /// AssociatedObject is still set while OnDetaching runs.
        /// </summary>
        internal void Detach()
        {
            OnDetaching();
            associatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject
        {
            get { return (T)associatedObject; }
        }
    }
}
