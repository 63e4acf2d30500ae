// Stands in for Telerik UI for WPF's RadDragAndDropManager, which no package registry serves: only
// the members that PelveLor uses, moving items with WPF's own mouse events, capture and a Popup.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls.DragDrop;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    public static class RadDragAndDropManager
    {
        public static readonly DependencyProperty AllowDragProperty = DependencyProperty.RegisterAttached(
            "AllowDrag", typeof(bool), typeof(RadDragAndDropManager), new PropertyMetadata(false, OnAllowDragChanged));
        public static readonly DependencyProperty AllowDropProperty = DependencyProperty.RegisterAttached(
            "AllowDrop", typeof(bool), typeof(RadDragAndDropManager), new PropertyMetadata(false));

        public static readonly RoutedEvent DragQueryEvent = Register<DragDropQueryEventArgs>("DragQuery");
        public static readonly RoutedEvent DropQueryEvent = Register<DragDropQueryEventArgs>("DropQuery");
        public static readonly RoutedEvent DragInfoEvent = Register<DragDropEventArgs>("DragInfo");
        public static readonly RoutedEvent DropInfoEvent = Register<DragDropEventArgs>("DropInfo");

        // One pointer drags at a time: the pressed element, and the options once the drag has started.
        private static FrameworkElement pressed;
        private static Point pressPoint;
        private static DragDropOptions options;
        private static Popup cuePopup;
        private static bool dropPossible;

        public static bool GetAllowDrag(DependencyObject element) { return (bool)element.GetValue(AllowDragProperty); }
        public static void SetAllowDrag(DependencyObject element, bool value) { element.SetValue(AllowDragProperty, value); }
        public static bool GetAllowDrop(DependencyObject element) { return (bool)element.GetValue(AllowDropProperty); }
        public static void SetAllowDrop(DependencyObject element, bool value) { element.SetValue(AllowDropProperty, value); }

        public static DragVisualCue GenerateVisualCue(FrameworkElement source)
        {
            return new DragVisualCue { Width = source.ActualWidth, Height = source.ActualHeight, Background = new VisualBrush(source) };
        }

        private static RoutedEvent Register<T>(string name) where T : DragDropEventArgs
        {
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(EventHandler<T>), typeof(RadDragAndDropManager));
        }

        private static void OnAllowDragChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null) return;
            element.PreviewMouseLeftButtonDown -= OnMouseDown;
            element.PreviewMouseMove -= OnMouseMove;
            element.PreviewMouseLeftButtonUp -= OnMouseUp;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnMouseDown;
                element.PreviewMouseMove += OnMouseMove;
                element.PreviewMouseLeftButtonUp += OnMouseUp;
            }
        }

        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            pressed = sender as FrameworkElement;
            pressPoint = e.GetPosition(pressed);
        }

        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (pressed == null || e.LeftButton != MouseButtonState.Pressed) return;
            Window window = Window.GetWindow(pressed);
            if (options == null && !StartDrag(e.GetPosition(pressed) - pressPoint, window)) return;

            Point point = e.GetPosition(window);
            options.CurrentDragPoint = point;
            cuePopup.HorizontalOffset = point.X;
            cuePopup.VerticalOffset = point.Y;

            FrameworkElement destination = FindDropTarget(window, point);
            if (destination != options.Destination && options.Destination != null)
            {
                Raise(DropInfoEvent, options.Destination, DragStatus.DropImpossible);
            }
            options.Destination = destination;
            dropPossible = false;
            if (destination != null)
            {
                options.Status = DragStatus.QueryContinueDrag;
                DragDropQueryEventArgs query = new DragDropQueryEventArgs(DropQueryEvent, options);
                destination.RaiseEvent(query);
                dropPossible = query.QueryResult == true;
                Raise(DropInfoEvent, destination, dropPossible ? DragStatus.DropPossible : DragStatus.DropImpossible);
            }
        }

        // Past the minimum drag distance, the source is asked twice; both must answer true.
        private static bool StartDrag(Vector moved, Window window)
        {
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return false;
            DragDropOptions candidate = new DragDropOptions { Source = pressed };
            foreach (DragStatus status in new[] { DragStatus.ValidateStart, DragStatus.DragPossible })
            {
                candidate.Status = status;
                DragDropQueryEventArgs query = new DragDropQueryEventArgs(DragQueryEvent, candidate);
                pressed.RaiseEvent(query);
                if (query.QueryResult != true)
                {
                    pressed = null;
                    return false;
                }
            }
            options = candidate;
            pressed.CaptureMouse();
            cuePopup = new Popup
            {
                Child = options.DragCue as UIElement,
                IsHitTestVisible = false,
                Placement = PlacementMode.Relative,
                PlacementTarget = window,
                IsOpen = true
            };
            return true;
        }

        private static FrameworkElement FindDropTarget(Window window, Point point)
        {
            HitTestResult hit = VisualTreeHelper.HitTest(window, point);
            DependencyObject element = hit == null ? null : hit.VisualHit;
            while (element != null && !GetAllowDrop(element))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            return element as FrameworkElement;
        }

        // The source hears of a completed drop before the destination, so it removes the item
        // before the destination inserts it.
        private static void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            pressed = null;
            if (options == null) return;
            options.Source.ReleaseMouseCapture();
            cuePopup.IsOpen = false;
            if (dropPossible)
            {
                Raise(DragInfoEvent, options.Source, DragStatus.DropComplete);
                Raise(DropInfoEvent, options.Destination, DragStatus.DropComplete);
            }
            else if (options.Destination != null)
            {
                Raise(DropInfoEvent, options.Destination, DragStatus.QueryResumeDrop);
            }
            options = null;
        }

        private static void Raise(RoutedEvent routedEvent, FrameworkElement target, DragStatus status)
        {
            options.Status = status;
            target.RaiseEvent(new DragDropEventArgs(routedEvent, options));
        }
    }

    public class DragVisualCue : ContentControl
    {
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
        }
    }

    public static class ControlExtensions
    {
        public static ItemsControl FindItemsConrolParent(this FrameworkElement element)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is ItemsControl))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as ItemsControl;
        }

        public static T GetTemplateChild<T>(this Control control, string name) where T : class
        {
            return control.Template.FindName(name, control) as T;
        }
    }
}
