// Stands in for Telerik UI for WPF (Telerik.Windows.Controls.DragDrop): the types that PelveLor's
// drag and drop handlers read, written from those callers.
using System.Windows;

namespace Telerik.Windows.Controls.DragDrop
{
    public enum DragStatus { ValidateStart, DragPossible, QueryContinueDrag, DropPossible, DropImpossible, QueryResumeDrop, DropComplete }

    public class DragDropOptions
    {
        public FrameworkElement Source { get; set; }
        public FrameworkElement Destination { get; set; }
        public object Payload { get; set; }
        public DragStatus Status { get; set; }
        public Point CurrentDragPoint { get; set; }
        public object DragCue { get; set; }
    }

    public class DragDropEventArgs : RoutedEventArgs
    {
        public DragDropEventArgs(RoutedEvent routedEvent, DragDropOptions options) : base(routedEvent)
        {
            Options = options;
        }

        public DragDropOptions Options { get; private set; }
    }

    public class DragDropQueryEventArgs : DragDropEventArgs
    {
        public DragDropQueryEventArgs(RoutedEvent routedEvent, DragDropOptions options) : base(routedEvent, options) { }

        public bool? QueryResult { get; set; }
    }
}
