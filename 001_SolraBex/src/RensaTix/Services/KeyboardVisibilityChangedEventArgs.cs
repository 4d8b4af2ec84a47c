/*
 * Carries whether the keyboard is visible, and its height.
 */
namespace RensaTix.Services
{
    public class KeyboardVisibilityChangedEventArgs : EventArgs
    {
        public bool IsVisible { get; set; }
        public double Height { get; set; }
    }
}
