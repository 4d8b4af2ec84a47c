// Stand-in for the MAUI community toolkit's EventToCommandBehavior and TouchBehavior (the package
// is not served here): the members the app's XAML sets. EventToCommandBehavior runs its Command
// with its CommandParameter when the named event of the view it is attached to is raised;
// TouchBehavior does the same when the view is tapped, through a tap gesture it adds to the view.
using System.Reflection;
using System.Windows.Input;

namespace CommunityToolkit.Maui.Behaviors
{
    public abstract class CommandBehavior<TView> : Behavior<TView> where TView : VisualElement
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CommandBehavior<TView>));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(CommandBehavior<TView>));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected void RunCommand()
        {
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
        }
    }

    public class EventToCommandBehavior : CommandBehavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        EventInfo eventInfo;
        Delegate handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            eventInfo = bindable.GetType().GetEvent(EventName)
                ?? throw new ArgumentException($"{bindable.GetType().Name} has no event {EventName}");
            handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this,
                typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic));
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            eventInfo.RemoveEventHandler(bindable, handler);
            base.OnDetachingFrom(bindable);
        }

        /// <summary>
        /// The command gets CommandParameter even when that is null, whereas the toolkit then
        /// passes the event args, or their EventArgsConverter result, in its place.
        /// </summary>
        void OnEvent(object sender, EventArgs e) => RunCommand();
    }

    public class TouchBehavior : CommandBehavior<View>
    {
        /// <summary>
        /// Only a plain tap runs Command here, through this recognizer added to the view's
        /// GestureRecognizers; the toolkit's long-press commands and pressed or hovered states are
        /// absent.
        /// </summary>
        readonly TapGestureRecognizer tap = new();

        public TouchBehavior()
        {
            tap.Tapped += (s, e) => RunCommand();
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.GestureRecognizers.Add(tap);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            bindable.GestureRecognizers.Remove(tap);
            base.OnDetachingFrom(bindable);
        }
    }
}
