/*
 * Finds the event named by EventName on the attached view by reflection and subscribes a delegate
 * of that event's handler type, so the bound Command can run. The behaviour copies the view's
 * BindingContext on attach and on every change, which lets Command bind to the view model.
 * EventName has to be set before attaching and must name a public event of the view's type.
 */
using System.Reflection;
using System.Windows.Input;

namespace PelraNor.Behaviours;

/// <summary>
/// Runs Command when the attached view raises the event named EventName; the command gets the
/// event's arguments. The behaviour takes the view's BindingContext, so Command binds to it.
/// </summary>
public class EventToCommandBehavior : Behavior<View>
{
    public static readonly BindableProperty EventNameProperty =
        BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

    /// <summary>
    /// Kept from attach so the binding-context handler can read the view and detach can remove the
    /// same delegate.
    /// </summary>
    View _view;
    EventInfo _event;
    Delegate _handler;

    public string EventName
    {
        get => (string)GetValue(EventNameProperty);
        set => SetValue(EventNameProperty, value);
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    protected override void OnAttachedTo(View view)
    {
        base.OnAttachedTo(view);
        _view = view;
        BindingContext = view.BindingContext;
        view.BindingContextChanged += OnBindingContextChanged;
        _event = view.GetType().GetEvent(EventName);
        // Binds the private OnEvent to this instance; handler types whose second parameter derives
        // from EventArgs fit it, because a delegate's parameters may be more derived than the
        // method's.
        _handler = Delegate.CreateDelegate(_event.EventHandlerType, this,
            typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic));
        _event.AddEventHandler(view, _handler);
    }

    protected override void OnDetachingFrom(View view)
    {
        // Removes the exact delegate instance added at attach, so the subscription really ends.
        _event.RemoveEventHandler(view, _handler);
        view.BindingContextChanged -= OnBindingContextChanged;
        _view = null;
        base.OnDetachingFrom(view);
    }

    void OnBindingContextChanged(object sender, EventArgs e) => BindingContext = _view.BindingContext;

    void OnEvent(object sender, EventArgs e)
    {
        // CanExecute gets the event arguments too; a null Command, or one that refuses, does
        // nothing.
        if (Command?.CanExecute(e) == true)
            Command.Execute(e);
    }
}
