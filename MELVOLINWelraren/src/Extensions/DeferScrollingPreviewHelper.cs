/*
 * Shows a preview of the item at the scroll thumb's position in a popup beside the pointer while a
 * Selector's scroll bar is dragged with deferred scrolling. Setting the attached template hooks
 * the Selector once it is loaded. It then finds the Selector's ScrollViewer and adds a CanExecute
 * handler for the deferred-scroll command there. Each query maps the thumb offset to an item index
 * and refreshes one static popup shared by every hooked Selector.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MELVOLIN.Welraren.Extensions
{
    // DataGrid, ListBox 등 항목이 많은 경우에 스크롤바를 드래그하는 와중에 미리보기를 할 수 있는 ContentTemplate을 설정하는 클래스
    public static class DeferScrollingPreviewHelper
    {
        /// <summary>
        /// One popup and one presenter serve all hooked Selectors, so only one preview is visible
        /// at a time.
        /// </summary>
        private static Popup PreviewPopup { get; set; }
        private static ContentPresenter PreviewContent { get; set; }

        static DeferScrollingPreviewHelper()
        {
            PreviewContent = new ContentPresenter();
            PreviewPopup = new Popup();
            PreviewPopup.AllowsTransparency = true;
            PreviewPopup.Child = PreviewContent;
            // With Absolute placement, the popup goes where PlacementRectangle says in screen
            // coordinates, which UpdatePreviewPopupContent sets.
            PreviewPopup.Placement = PlacementMode.Absolute;
        }

        public static readonly DependencyProperty DeferScrollingPreviewTemplateProperty =
            DependencyProperty.RegisterAttached("DeferScrollingPreviewTemplate", typeof(DataTemplate), typeof(DeferScrollingPreviewHelper),
                new UIPropertyMetadata(null, new PropertyChangedCallback(OnPreviewTemplateChange)));

        public static DataTemplate GetDeferScrollingPreviewTemplate(Selector obj)
        {
            return (DataTemplate)obj.GetValue(DeferScrollingPreviewTemplateProperty);
        }

        public static void SetDeferScrollingPreviewTemplate(Selector obj, DataTemplate value)
        {
            obj.SetValue(DeferScrollingPreviewTemplateProperty, value);
        }

        private static void OnPreviewTemplateChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var Selector = sender as Selector;
            // An unloaded Selector has no visual tree to search yet, so hooking waits for Loaded.
            // The handler stays subscribed, so a later load runs OnSelectorLoaded again.
            if (Selector.IsLoaded)
                OnSelectorLoaded(Selector);
            else
                Selector.Loaded += (ss, ee) => OnSelectorLoaded(Selector);
        }

        private static void OnSelectorLoaded(Selector Selector)
        {
            ScrollViewer ScrollViewer = GetVisualChild<ScrollViewer>(Selector);

            // Selector의 Template을 사용중인 경우 UI 요소가 생성되기 전에 ScrollBar를 찾지 못하기 때문에 Template을 Apply해준다.
            if (ScrollViewer == null)
            {
                Selector.ApplyTemplate();
                ScrollViewer = GetVisualChild<ScrollViewer>(Selector);
            }

            // A template with no scroll viewer has nothing to preview, and a Selector loaded again
            // already has its binding.
            if (ScrollViewer == null || ScrollViewer.CommandBindings.OfType<CommandBinding>().Any(b => b.Command == ScrollBar.DeferScrollToVerticalOffsetCommand))
                return;

            // Only a CanExecute handler is given, with no Executed handler. The thumb offset
            // arrives as the command parameter.
            ScrollViewer.CommandBindings.Add(new CommandBinding(ScrollBar.DeferScrollToVerticalOffsetCommand, null, (s, e) => OnDeferScrolling(Selector, ScrollViewer, e)));
        }

        private static void OnDeferScrolling(Selector Selector, ScrollViewer ScrollViewer, CanExecuteRoutedEventArgs e)
        {
            // Set before any early return, so the command stays executable whether or not a
            // preview is shown.
            e.CanExecute = true;

            if (Selector == null || ScrollViewer == null)
                return;

            if (!(e.Parameter is double))
                return;

            FrameworkElement Target = Mouse.DirectlyOver as FrameworkElement;
            if (Target == null || Mouse.LeftButton == MouseButtonState.Released)
            {
                // Releasing the left button ends the drag, so the preview closes.
                PreviewPopup.IsOpen = false;
            }
            else if (Selector.Items.Count > 0)
            {
                // Parameter = 스크롤 바의 위치
                // Selector.Items.Count = 전체 항목 갯수
                // ScrollViewer.ScrollableHeight = 스크롤 할 수 있는 범위 (최소값은 항상 0)
                
                int TargetIndex = (int)(Selector.Items.Count * ((double)e.Parameter / ScrollViewer.ScrollableHeight));

                // Example: 200 items, ScrollableHeight 1000 and offset 250 give (int)(200 × 0.25)
                // = 50. An offset of 1000 gives 200, clamped below to 199.
                if (TargetIndex < 0)
                    TargetIndex = 0;

                if (TargetIndex >= Selector.Items.Count)
                    TargetIndex = Selector.Items.Count - 1;

                var selectedItem = Selector.Items[TargetIndex];
                UpdatePreviewPopupContent(Target, selectedItem, GetDeferScrollingPreviewTemplate(Selector));
            }
        }

        private static void UpdatePreviewPopupContent(FrameworkElement Target, object Content, DataTemplate Template)
        {
            PreviewContent.Content = Content;
            PreviewContent.ContentTemplate = Template;
            // Measuring with unbounded space fills DesiredSize, which the placement math below
            // reads.
            PreviewContent.Measure(new Size(Double.MaxValue, Double.MaxValue));
            PreviewPopup.PlacementTarget = Target;
            PreviewPopup.IsOpen = true;

            // Puts the preview left of the element under the pointer, vertically centred on it.
            // Example: a preview 100 high next to a target 20 high moves up 40.
            var PopupPoint = Target.PointToScreen(new Point());
            PopupPoint.X += -PreviewContent.DesiredSize.Width;
            PopupPoint.Y += -(PreviewContent.DesiredSize.Height / 2.0f - Target.ActualHeight / 2.0f);
            PreviewPopup.PlacementRectangle = new Rect(PopupPoint, PreviewContent.DesiredSize);
        }

        /// <summary>
        /// Depth-first search: each child is checked, then its subtree, before the next sibling.
        /// Returns the first T found, or null.
        /// </summary>
        private static T GetVisualChild<T>(DependencyObject Parent) where T : Visual
        {
            T Child = default(T);
            var ChildrenCount = VisualTreeHelper.GetChildrenCount(Parent);

            for (var i = 0; i < ChildrenCount; i++)
            {
                var v = (Visual)VisualTreeHelper.GetChild(Parent, i);
                Child = v as T;
                if (Child == null)
                    Child = GetVisualChild<T>(v);

                if (Child != null)
                    break;
            }

            return Child;
        }
    }
}
