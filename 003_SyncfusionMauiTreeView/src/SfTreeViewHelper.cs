using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Syncfusion.TreeView.Engine;

namespace Syncfusion.Maui.TreeView
{
    /// <summary>
    /// This class helps to get the <see cref="SfTreeView"/> for required operations.
    /// </summary>
    internal static class SfTreeViewHelper
    {
        /// <summary>
        /// Get the node at the specified row index in the tree view.
        /// </summary>
        /// <param name="treeView">The TreeView instance.</param>
        /// <param name="rowIndex">The row index of the node.</param>
        /// <returns>The node at the specified row index, or null if not found.</returns>
        internal static TreeViewNode? GetNodeAtRowIndex(this SfTreeView treeView, int rowIndex)
        {
            if (treeView is not null && treeView.View is not null && treeView.View.RootNode is not null)
            {
                // Row indexes outside 0 to Count minus one return null instead of throwing; with 3
                // nodes, rows 0 to 2 are valid.
                if (rowIndex >= 0 && treeView.View.RootNode.Count > rowIndex)
                {
                    return treeView.View.RootNode[rowIndex];
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the hierarchy property descriptor for the specified tree view node.
        /// </summary>
        /// <param name="treeView">The TreeView instance.</param>
        /// <param name="treeViewNode">The tree view node.</param>
        /// <returns>The hierarchy property descriptor for the specified tree view node, or null if not found.</returns>
        internal static HierarchyPropertyDescriptor? GetHierarchyPropertyDescriptor(this SfTreeView treeView, TreeViewNode treeViewNode)
        {
            // The first descriptor whose target type equals the content's exact type wins; derived
            // types do not match a base type descriptor.
            if (treeView.HierarchyPropertyDescriptors != null && treeView.HierarchyPropertyDescriptors.Count > 0)
            {
                foreach (var item in treeView.HierarchyPropertyDescriptors)
                {
                    if (treeViewNode is not null && treeViewNode.Content is not null)
                    {
                        if (item.TargetType == treeViewNode.Content.GetType())
                        {
                            return item;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the source list from the specified collection.
        /// </summary>
        /// <param name="collection">The collection to convert into source list.</param>
        /// <returns>The source list.</returns>
        internal static IList? GetSourceListCollection(IEnumerable? collection)
        {
            if (collection == null)
            {
                return null;
            }

            IList? sourceList = null;
            // A list is used as it stands, and an IListSource is asked for its list; other
            // collections give null.
            if (collection is IList list)
            {
                sourceList = list;
            }
            else if (collection is IListSource listSource)
            {
                sourceList = listSource.GetList();
            }

            return sourceList;
        }

        /// <summary>
        /// Removes the specified node from bound view.
        /// </summary>
        /// <param name="treeView">The TreeView instance.</param>
        /// <param name="node">The tree view node.</param>
        [UnconditionalSuppressMessage("Trimming", "IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code", Justification = "<Pending>")]
        [UnconditionalSuppressMessage("AOT", "IL3050:Using member 'Syncfusion.TreeView.Engine.TreeNestedCollectionView.GetChildSource(Object, String, TreeViewNode, Boolean)' which has 'RequiresDynamicCodeAttribute' can break functionality when AOT compiling. Creating dynamic CallSite at runtime.", Justification = "<Pending>")]
        internal static void RemoveNodeOnBoundView(this SfTreeView treeView, TreeViewNode node)
        {
            // Only a nested collection view has child sources to edit; for any other view the node
            // is left in place and nothing below runs.
            if (treeView.View is not TreeNestedCollectionView)
            {
                return;
            }

            var parentNode = node.ParentNode;

            // The source collection is not updated if TreeView.SortDescriptors is applied because do not know whether the source collection property of the collection is IList or IEnumerable
            if (treeView.SortDescriptors.Count == 0)
            {
                // A root node has no parent whose child property could hold it, so its content is
                // removed through the queryable view itself.
                if (parentNode == null && treeView.View is TreeQueryableCollectionView treeQueryableCollectionView)
                {
                    treeQueryableCollectionView.Remove(node.Content!);
                }
                else
                {
                    IEnumerable? childSource = null;

                    if (treeView.HierarchyPropertyDescriptors != null && treeView.HierarchyPropertyDescriptors.Count > 0)
                    {
                        // The parent is passed with a null-forgiving operator; a null parent
                        // simply finds no descriptor, because the lookup skips nodes without
                        // content.
                        var descriptor = GetHierarchyPropertyDescriptor(treeView, parentNode!);

                        // Descriptors are matched by the parent content's exact runtime type, so a
                        // parent whose type has no descriptor leaves the child source null and the
                        // data untouched.
                        if (descriptor != null && treeView.View is TreeNestedCollectionView nestedCollection && parentNode != null)
                        {
                            childSource = nestedCollection.GetChildSource(
                                            parentNode.Content,
                                            descriptor.ChildPropertyName, node, true);
                        }
                    }
                    else if (treeView.View is TreeNestedCollectionView nestedCollectionView && parentNode != null)
                    {
                        childSource = nestedCollectionView.GetChildSource(parentNode.Content, treeView.ChildPropertyName, node, true);
                    }

                    // Only IList or IListSource child collections can be edited; a plain
                    // IEnumerable yields null here and the item stays in the bound data.
                    var childSourceList = GetSourceListCollection(childSource);

                    // The Contains check keeps Remove from being called for content that is not in
                    // this list.
                    if (childSourceList != null && childSourceList.Contains(node.Content))
                    {
                        childSourceList.Remove(node.Content);
                    }
                }
            }

            // The node is detached from the view even when the source was not edited, so the
            // display and the bound data can differ, for example while sorting is applied.
            treeView.View.RootNode?.Remove(node);

            // Collapsing a parent that lost its last child keeps it from staying in an expanded
            // state with nothing under it.
            if (parentNode != null && !parentNode.HasChildNodes)
            {
                parentNode.IsExpanded = false;
            }
        }

        #region Empty View
        /// <summary>
        /// Determines whether the view has an empty view.
        /// </summary>
        /// <param name="treeView">The TreeView instance.</param>
        /// <returns>
        /// <c>True</c> if the treeView has an empty view; otherwise, <c>false</c>.
        /// </returns>
        internal static bool HasEmptyView(this SfTreeView? treeView)
        {
            return treeView is not null && treeView.EmptyView is not null;
        }

        /// <summary>
        /// Determines whether the specified TreeView has an empty view template.
        /// </summary>
        /// <param name="treeView">The TreeView instance to check.</param>
        /// <returns>
        /// <c>True</c> if the specified TreeView is not null and has an empty view template;
        /// otherwise, <c>false</c>.
        /// </returns>
        internal static bool HasEmptyViewTemplate(this SfTreeView? treeView)
        {
            return treeView is not null && treeView.EmptyViewTemplate is not null;
        }

        /// <summary>
        /// Determines if the empty view should be shown in the TreeView.
        /// </summary>
        /// <param name="treeView">The TreeView instance to check.</param>
        /// <returns>True if the empty view should be shown; otherwise, false.</returns>
        internal static bool ShowEmptyView(this SfTreeView? treeView)
        {
            // A null node collection and an empty one both count as empty, but only when an empty
            // view is set.
            if (treeView.HasEmptyView() && (treeView.Nodes == null ||
                (treeView.Nodes != null && treeView.Nodes.Count == 0)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the empty view should be shown for the specified TreeView.
        /// </summary>
        /// <param name="treeView">The TreeView instance.</param>
        /// <returns>
        /// Returns <c>true</c> if the empty view should be shown; otherwise, <c>false</c>.
        /// </returns>
        internal static bool ShowEmptyViewTemplate(this SfTreeView? treeView)
        {
            // A template is applied only when the empty view is data; a view or a string is shown
            // directly.
            if (treeView.HasEmptyView() && treeView.HasEmptyViewTemplate() &&
                treeView.EmptyView is not View && treeView.EmptyView is not string)
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
