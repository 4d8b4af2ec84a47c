using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace RensaTix.Helpers;

/// <summary>
/// DisplayActionSheetAsync extensions with a cancel button,
/// taking pairs of (label, actionKey).
/// - label:     the text shown on the button
/// - actionKey: your own token for the resulting action
/// </summary>
/// Returns the actionKey for the selected option (or null if cancelled).
public static class LocalizedActionSheet
{
    /// <summary>
    /// Shows an action sheet with a cancel button on the given page,
    /// returning your actionKey, or null if cancelled.
    /// </summary>
    /// <param name="page">The current page.</param>
    /// <param name="titleKey">Title of the sheet.</param>
    /// <param name="cancelKey">Text of the cancel button.</param>
    /// <param name="options">
    /// Tuples of (label, actionKey):
    /// - label: the button text.
    /// - actionKey: your own token to identify which button was tapped.
    /// </param>
    /// <returns>The actionKey of the selected option, or null if cancelled.</returns>
    public static async Task<string> DisplayLocalizedActionSheetAsync(
        this Microsoft.Maui.Controls.Page page,
        string titleKey,
        string cancelKey,
        params (string, string)[] options)
    {
        // The keys are shown exactly as passed; no lookup happens here.
        var title = titleKey;
        var cancel = cancelKey;

        // Show the native sheet.
        var labels = options.Select(o => o.Item1).ToArray();
        // Passing null as the destruction text means no destructive button is shown.
        var tapped = await page.DisplayActionSheetAsync(title, cancel, null, labels);

        // Empty or cancel tapped → null
        if (string.IsNullOrEmpty(tapped) || tapped == cancel)
            return null;

        // Map tapped label back to its actionKey
        var index = Array.IndexOf(labels, tapped);
        return index >= 0 ? options[index].Item2 : null;
    }

    /// <summary>
    /// Shows an action sheet with a cancel button on the current Shell (without one, on the page
    /// of the view's window), returning your actionKey, or null if cancelled.
    /// </summary>
    public static async Task<string> DisplayLocalizedActionSheetAsync(
        this ContentView view,
        string titleKey,
        string cancelKey,
        params (string, string)[] options)
    {
        var title = titleKey;
        var cancel = cancelKey;

        var labels = options.Select(o => o.Item1).ToArray();
        // The sheet is shown on Shell.Current; an app without a Shell shows it on this view's window page.
        var page = Shell.Current ?? view.Window.Page;
        var tapped = await page.DisplayActionSheetAsync(title, cancel, null, labels);

        // Empty or cancel tapped → null
        if (string.IsNullOrEmpty(tapped) || tapped == cancel)
            return null;

        // Map tapped label back to its actionKey
        var index = Array.IndexOf(labels, tapped);
        return index >= 0 ? options[index].Item2 : null;
    }
}
