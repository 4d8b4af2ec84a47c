namespace SolraBex;

/// <summary>
/// The app has one window, and its page is the signage screen.
/// </summary>
public class App : Application
{
    protected override Window CreateWindow(IActivationState activationState)
    {
        return new Window(new SelmeRaMainPage());
    }
}
