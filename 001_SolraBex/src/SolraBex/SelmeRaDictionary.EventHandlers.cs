/*
 * Event handlers for the controls in this resource dictionary. Two handlers strip or replace
 * spaces in entry text as it is typed. Four dropdown pickers write their selection into the bound
 * ChannelViewModel as title, slug and description strings; the livestream picker also keeps
 * exactly one check mark in PRLivestreamComboSelected. Menu items expand or collapse a channel
 * template tree, and a media element starts playing whenever its source changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using SolraBex.ViewModel;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Picker;

namespace SolraBex
{
    public partial class SelmeRaDictionary : ResourceDictionary
    {
        /// <summary>
        /// Removes every space as the user types, so "my channel" becomes "mychannel".
        /// </summary>
        void OnSenderTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // Assigning Text raises TextChanged again, but the second pass finds no spaces to
            // replace.
            entry.Text = entry.Text.Replace(" ", "");
        }

        /// <summary>
        /// Turns each space into a hyphen as the user types, so "my app" becomes "my-app".
        /// </summary>
        void OnAppTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            entry.Text = entry.Text.Replace(" ", "-");
        }

        /// <summary>
        /// Multi-select picker: the titles, slugs and descriptions of all selected items are joined
        /// with "| ", so two items titled A and B give "A| B". The three strings keep the same item
        /// order, so the nth part of each refers to the same item.
        /// </summary>
        void OnPPNewsFeedsPlayListComboSelectionChanged(object sender, Syncfusion.Maui.Picker.SelectionChangedEventArgs e)
        {
            if (sender is SfDropdownEntryPicker dropdownEntryPicker)
            {
                if (dropdownEntryPicker.DataContext is ChannelViewModel viewModel)
                {
                    // A value that is not an object list, including null, clears all three view
                    // model strings.
                    if (e.Value is IReadOnlyList<Object> items && items != null)
                    {
                        // Each selected object is cast to GenericComboBoxViewModel so that its
                        // Title, Slug and Description can be read.
                        List<GenericComboBoxViewModel> selectedItems = items.ToList().Select(x => x as GenericComboBoxViewModel).ToList();

                        var title = selectedItems.Select(x => x.Title);
                        viewModel.PPNewsFeedsPlayListCombo = string.Join("| ", title);

                        var slugs = selectedItems.Select(x => x.Slug);
                        viewModel.PPNewsFeedsPlayListComboSlug = string.Join("| ", slugs);

                        var desc = selectedItems.Select(x => x.Description);
                        viewModel.PPNewsFeedsPlayListComboDescription = string.Join("| ", desc);
                    }
                    else
                    { 
                        viewModel.PPNewsFeedsPlayListCombo = null;
                        viewModel.PPNewsFeedsPlayListComboSlug = null;
                        viewModel.PPNewsFeedsPlayListComboDescription = null;
                    }
                }
            }
        }

        /// <summary>
        /// Single-choice picker: only the last selected item is used, and its entry in
        /// PRLivestreamComboSelected is the only one left checked.
        /// </summary>
        void OnPRLivestreamComboSelectionChanged(object sender, Syncfusion.Maui.Picker.SelectionChangedEventArgs e)
        {
            if (sender is SfDropdownEntryPicker dropdownEntryPicker)
            {
                if (dropdownEntryPicker.DataContext is ChannelViewModel viewModel)
                {
                    // Every check mark is cleared first, so each branch below starts from a state
                    // where none is set.
                    foreach (var kv in viewModel.PRLivestreamComboSelected)
                    {
                        kv.Value.IsChecked = false;
                    }

                    if (e.Value is IReadOnlyList<object> items && items != null)
                    {
                        List<GenericComboBoxViewModel> selectedItems = items.ToList().Select(x => x as GenericComboBoxViewModel).ToList();

                        // LastOrDefault keeps only the most recent choice; an empty list sets
                        // title, slug and description to null.
                        var title = selectedItems.Select(x => x.Title).ToList().LastOrDefault();
                        viewModel.PRLivestreamCombo = title;

                        var slug = selectedItems.Select(x => x.Slug).ToList().LastOrDefault();
                        viewModel.PRLivestreamComboSlug = slug;

                        var desc = selectedItems.Select(x => x.Description).ToList().LastOrDefault();
                        viewModel.PRLivestreamComboDescription = desc;

                        var finalSelection = selectedItems.LastOrDefault();
                        // The last item in the list gets the check mark, and the title, slug and
                        // description above come from it too; a cleared selection (an empty list)
                        // checks none. Its Title must be a key in PRLivestreamComboSelected.
                        if (finalSelection != null)
                            viewModel.PRLivestreamComboSelected[finalSelection.Title].IsChecked = true;
                    }
                    else
                    {
                        // Every IsChecked was just cleared at the loop above, so this toggle sets
                        // the current PRLivestreamCombo entry back to true. This re-checks the
                        // existing choice when the picker reports no value. PRLivestreamCombo must
                        // be a key in the dictionary. A non-null value that is not a list leaves
                        // every entry unchecked.
                        if (e.Value == null)
                        {
                            viewModel.PRLivestreamComboSelected[viewModel.PRLivestreamCombo].IsChecked = !viewModel.PRLivestreamComboSelected[viewModel.PRLivestreamCombo].IsChecked;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same joining rule as the news feed picker, here for templates: the selections become "|
        /// "-separated title, slug and description strings, or all three become null when no list
        /// is given.
        /// </summary>
        void OnMPRTemplatesComboSelectionChanged(object sender, Syncfusion.Maui.Picker.SelectionChangedEventArgs e)
        {
            if (sender is SfDropdownEntryPicker dropdownEntryPicker)
            {
                if (dropdownEntryPicker.DataContext is ChannelViewModel viewModel)
                {
                    if (e.Value is IReadOnlyList<Object> items && items != null)
                    {
                        List<GenericComboBoxViewModel> selectedItems = items.ToList().Select(x => x as GenericComboBoxViewModel).ToList();

                        var title = selectedItems.Select(x => x.Title);
                        viewModel.MPRTemplatesCombo = string.Join("| ", title);

                        var slugs = selectedItems.Select(x => x.Slug);
                        viewModel.MPRTemplatesComboSlug = string.Join("| ", slugs);

                        var desc = selectedItems.Select(x => x.Description);
                        viewModel.MPRTemplatesComboDescription = string.Join("| ", desc);
                    }
                    else
                    {
                        viewModel.MPRTemplatesCombo = null;
                        viewModel.MPRTemplatesComboSlug = null;
                        viewModel.MPRTemplatesComboDescription = null;
                    }
                }
            }
        }

        /// <summary>
        /// Same joining rule again, for RSS feeds. Selecting X and Y gives "X| Y" for the titles
        /// and the matching order for slugs and descriptions.
        /// </summary>
        void OnRssFeedsComboSelectionChanged(object sender, Syncfusion.Maui.Picker.SelectionChangedEventArgs e)
        {
            if (sender is SfDropdownEntryPicker dropdownEntryPicker)
            {
                if (dropdownEntryPicker.DataContext is ChannelViewModel viewModel)
                {
                    if (e.Value is IReadOnlyList<Object> items && items != null)
                    {
                        List<GenericComboBoxViewModel> selectedItems = items.ToList().Select(x => x as GenericComboBoxViewModel).ToList();

                        var title = selectedItems.Select(x => x.Title);
                        viewModel.RssFeedsCombo = string.Join("| ", title);

                        var slugs = selectedItems.Select(x => x.Slug);
                        viewModel.RssFeedsComboSlug = string.Join("| ", slugs);

                        var desc = selectedItems.Select(x => x.Description);
                        viewModel.RssFeedsComboDescription = string.Join("| ", desc);
                    }
                    else
                    {
                        viewModel.RssFeedsCombo = null;
                        viewModel.RssFeedsComboSlug = null;
                        viewModel.RssFeedsComboDescription = null;
                    }
                }
            }
        }

        /// <summary>
        /// Expands the tree from a menu item whose binding context is the ObservableCollection of
        /// ChannelTemplateModel.
        /// </summary>
        void OnOpenAllTreeItems(object sender, EventArgs e)
        {
            MenuFlyoutItem? menuFlyoutItem = sender as MenuFlyoutItem;
            if (menuFlyoutItem.BindingContext != null)
            {
                ObservableCollection<Models.ChannelTemplateModel> channelTemplateModel = menuFlyoutItem.BindingContext as ObservableCollection<Models.ChannelTemplateModel>;
                // Only two levels are touched: each top-level template and its ChildChannels.
                // Deeper nodes keep their own IsExpanded value.
                foreach (var item in channelTemplateModel)
                {
                    item.IsExpanded = true;
                    item.ChildChannels.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Mirror of OnOpenAllTreeItems: sets IsExpanded to false on the same two levels, using the
        /// same binding context.
        /// </summary>
        void OnCollapseAllTreeItems(object sender, EventArgs e)
        {
            MenuFlyoutItem? menuFlyoutItem = sender as MenuFlyoutItem;
            if (menuFlyoutItem.BindingContext != null)
            {
                ObservableCollection<Models.ChannelTemplateModel> channelTemplateModel = menuFlyoutItem.BindingContext as ObservableCollection<Models.ChannelTemplateModel>;
                foreach (var item in channelTemplateModel)
                {
                    item.IsExpanded = false;
                    item.ChildChannels.IsExpanded = false;
                }
            }
        }

        void OnChildItemSwipedLeft(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Starts playback as soon as a MediaElement gets a new source, so no separate play action
        /// is needed.
        /// </summary>
        void OnMediaElementSourceChanged(object sender, EventArgs e)
        {
            // Any exception thrown while checking the source or calling Play is caught and
            // ignored, so a source change never propagates an error to the caller.
            try
            {
                if (sender is MediaElement mediaElement)
                {

                    // A source cleared to null leaves the element as it is.
                    if (mediaElement.Source is not null)
                    {
                        // URI sources play only if their original string parses as an absolute
                        // URI. A relative path such as videos/a.mp4 fails the check and does not
                        // start. Any other non-null source type plays directly.
                        if (mediaElement.Source is UriMediaSource)
                        {
                            if (Uri.TryCreate(((UriMediaSource)mediaElement.Source).Uri.OriginalString, UriKind.Absolute, out Uri? uriResult))
                            {
                                mediaElement.Play();
                            }
                        }
                        else
                        {
                            mediaElement.Play();
                        }
                    }
                }
            }
            catch
            {

            }
        }
    }
}
