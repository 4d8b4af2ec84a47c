/*
 * Contract that reports on-screen keyboard visibility and height through a change event, with
 * explicit calls to start and stop listening.
 */
namespace RensaTix.Services
{
    public interface ISoftKeyboardService
    {
        event System.EventHandler<KeyboardVisibilityChangedEventArgs> VisibilityChanged;

        bool IsVisible { get; } 
        double CurrentHeight { get; }

        void StartListening();
        void StopListening();
    }
}
