using System;
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.TreeView
{
    /// <summary>
    /// Represents the extension method of the <see cref="TreeViewItem"/>.
    /// </summary>
    internal static class TreeViewItemExtensions
    {
        #region Fields

        /// <summary>
        /// Refers the tree view item.
        /// </summary>
        private static TreeViewItem? treeViewItem;

        #endregion

        #region Methods

        #region Internal Methods
        /// <summary>
        /// Gets the raw points of drag and drop indent view.
        /// </summary>
        /// <param name="treeViewItem">treeviewitem instance.</param>
        /// <param name="touchPoints">touch points.</param>
        /// <param name="platformView">The platform view.</param>
        /// <returns>returns raw points of indent view.</returns>
        internal static Point GetRawPoints(this TreeViewItem treeViewItem, Point touchPoints, object? platformView)
        {
            var element = platformView as Microsoft.UI.Xaml.UIElement;
            // Transforming against null gives coordinates relative to the window root rather than
            // the element.
            var point = element.TransformToVisual(null).TransformPoint(new Windows.Foundation.Point(touchPoints.X, touchPoints.Y));

            // Only right-to-left horizontal scrolling mirrors X; with a 400-wide tree a raw X of
            // 100 becomes 300.
            if (treeViewItem != null && treeViewItem.TreeViewItemInfo.TreeView.IsRTL && treeViewItem.TreeViewItemInfo.TreeView.ExtendedScrollView.Orientation == ScrollOrientation.Horizontal)
            {
                // In RTL the any x pointer value is triggered based on scroll view. Since we are using handlers to arrange the items, we don't know the current position. 
                // Hence getting current position on windows as per the interactions with the visual tree items.
                point.X = ((VisualElement)treeViewItem.TreeViewItemInfo.TreeView).Width - point.X;
            }

            return new Point(point.X, point.Y);
        }

        /// <summary>
        /// To process the drag and drop actions based on pointer events.
        /// </summary>
        /// <param name="item">The TreeViewItem to which the drag-and-drop action is applied.</param>
        /// <param name="action">PointerActions Enum member.</param>
        internal static void ProcessDragDrop(this TreeViewItem item, PointerActions action)
        {
            switch (action)
            {
                case PointerActions.Pressed:
                    StartLongPressTimer(item);
                    // A single static field tracks the pressed item, so only one item at a time
                    // can reach the long press handler.
                    treeViewItem = item;
                    // Cleared on each press so a hold flag from an earlier press does not carry
                    // over.
                    treeViewItem.IsHoldingTriggered = false;
                    break;
                case PointerActions.Released:
                case PointerActions.Exited:
                case PointerActions.Cancelled:
                    StopLongPressTimer(item);
                    // Clearing the item makes a tick that fires late do nothing besides stopping
                    // the timer.
                    treeViewItem = null;
                    break;
            }
        }

        /// <summary>
        /// Method to stop the long press timer.
        /// </summary>
        /// <param name="item">The TreeViewItem.</param>
        private static void StopLongPressTimer(TreeViewItem item)
        {
            if (item != null && item.LongPressTimer != null)
            {
                var timer = item.LongPressTimer;
                timer.Tick -= LongPressTimer_Tick;
                timer.Stop();
            }
        }

        /// <summary>
        /// Method to start the long press timer. 
        /// </summary>
        /// <param name="item">The TreeViewItem.</param>
        private static void StartLongPressTimer(TreeViewItem item)
        {
            if (item != null && item.LongPressTimer != null)
            {
                var timer = item.LongPressTimer;
                // The handler is unhooked in StopLongPressTimer, so each press adds at most one
                // subscription as long as every press is followed by a release, exit or cancel.
                timer.Tick += LongPressTimer_Tick;
                timer.Start();
            }
        }

        /// <summary>
        /// Triggers the long press simulation after timer stop. 
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The EventArgs.</param>
        private static void LongPressTimer_Tick(object? sender, EventArgs e)
        {
            // Only the pressed item's own timer raises the long press and is stopped here; a tick
            // from an earlier item's timer does neither, and that item's release stops its timer.
            if (treeViewItem?.LongPressTimer != sender)
                return;
            if (treeViewItem != null && treeViewItem.TreeViewItemInfo != null)
            {
                var treeView = treeViewItem.TreeViewItemInfo.TreeView;
                if (treeView != null && treeView.AllowDragging)
                {
                    treeViewItem.IsHoldingTriggered = true;
                    // The resolver returns the origin for any element, and minus one for both
                    // coordinates is passed as the touch point.
                    var specificPoint = Point.Zero;
                    Func<IElement, Point?> func = (IElement element) => specificPoint;
                    var args = new LongPressEventArgs(func, new Point(-1, -1));
                    treeViewItem.OnLongPress(args);
                }
            }
            // Stopped after the first tick, so a long press fires once per press.
            StopLongPressTimer(treeViewItem!);
        }
        #endregion
        #endregion
    }
}
