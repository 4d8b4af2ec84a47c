#if ANDROID
using AndroidX.Fragment.App;
using Microsoft.Maui.ApplicationModel;
namespace RensaTix.Helpers;

public static class AndroidDialogFragmentHelper
{
    //MAUI -> DialogFragment mapping methods

    public static IReadOnlyList<DialogFragment> GetAllDialogFragments()
    {
        if (Platform.CurrentActivity is not FragmentActivity activity)
            return new List<DialogFragment>();

        var dialogFragments = new List<DialogFragment>();
        CollectDialogFragments(activity.SupportFragmentManager, dialogFragments);

        return dialogFragments;
    }

    public static DialogFragment? GetTopVisibleDialogFragment()
    {
        return GetAllDialogFragments()
            .Reverse()          // top of backstack last
            .FirstOrDefault(d => d.Dialog?.IsShowing == true);
    }

    public static DialogFragment? TryGetDialogFragmentForPage(Page page)
    {
        if (Platform.CurrentActivity is not FragmentActivity activity)
            return null;
        if (page?.Handler is null)
            return null;

        string[] possibleModalTags = new string[]
        {
                page.Id.ToString(),
                page.GetHashCode().ToString()
        };

        foreach (var t in possibleModalTags)
        {
            var f = activity.SupportFragmentManager.FindFragmentByTag(t) as DialogFragment;
            if (f is not null)
                return f;
        }

        // fallback, might not work that well
        return GetAllDialogFragments().FirstOrDefault();
    }

    // Android DialogFragment collecting methods

    static void CollectDialogFragments(FragmentManager fm, List<DialogFragment> acc)
    {
        if (fm is null) return;

        foreach (var f in fm.Fragments)
        {
            if (f is DialogFragment d)
                acc.Add(d);

            CollectDialogFragments(f.ChildFragmentManager, acc);
        }
    }
}
#endif
