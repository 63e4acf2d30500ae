/*
 * Carries a dragged item and where it should land relative to its target.
 */
using System;
using Telerik.Windows.Controls;

namespace PelveLor
{
    public class DragDropOperation
    {
        public DropPosition DropPosition { get; set; }
        public Object Payload { get; set; }
    }
}
