/*
 * Drives a window with two file lists that are merged pair by pair. Files dropped from the shell
 * are added without duplicate paths and re-sorted by name, and Telerik drag and drop moves items
 * within or between the lists. Each list's ItemsSource is an ObservableCollection<object> holding
 * the ListBoxItem objects themselves, so a dragged element is also the data being moved. A drag
 * passes through OnDragQuery, which wraps the source in a DragDropOperation, then OnDropQuery,
 * which picks its drop position, then OnDropInfo and OnDragInfo, which animate a cue, insert at
 * the target and remove from the source. The output folder persists in user settings between runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Telerik.Windows.Controls.DragDrop;
using Telerik.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace PelveLor
{
    /// <summary>
    /// Window1.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Window1 : Window
    {
        #region Member & SUb class
        /// <summary>
        /// Pairs a file name with its full path so ListSort can order a list by the shown name
        /// while keeping the path; CompareTo compares Content only, with culture-sensitive string
        /// comparison, so two paths with the same file name compare equal.
        /// </summary>
        public class MyObject : IComparable<MyObject>
        {
            private string content;

            public string Content
            {
                get { return content; }
                set { content = value; }
            }
            private string tooltip;

            public string Tooltip
            {
                get { return tooltip; }
                set { tooltip = value; }
            }

            public MyObject(string content, string tooltip)
            {
                this.content = content;
                this.tooltip = tooltip;
            }

            //Content를 기준으로 소팅.
            public int CompareTo(MyObject obj)
            {
                return this.content.CompareTo(obj.Content);
            }

        }
        #endregion
        public Window1()
        {
            InitializeComponent();
            // Both lists must keep an ObservableCollection<object> as ItemsSource, because the
            // drop, remove and sort handlers cast it back to that type and the drag handlers use
            // it as an IList.
            listBox1.ItemsSource = new ObservableCollection<object>();
            listBox2.ItemsSource = new ObservableCollection<object>();
            // The same four handlers go on both lists, so an item can be reordered within a list
            // or dragged into the other one.
            listBox1.AddHandler(RadDragAndDropManager.DropQueryEvent, new EventHandler<DragDropQueryEventArgs>(OnDropQuery));
            listBox1.AddHandler(RadDragAndDropManager.DragQueryEvent, new EventHandler<DragDropQueryEventArgs>(OnDragQuery));
            listBox1.AddHandler(RadDragAndDropManager.DropInfoEvent, new EventHandler<DragDropEventArgs>(OnDropInfo));
            listBox1.AddHandler(RadDragAndDropManager.DragInfoEvent, new EventHandler<DragDropEventArgs>(OnDragInfo));
            listBox2.AddHandler(RadDragAndDropManager.DropQueryEvent, new EventHandler<DragDropQueryEventArgs>(OnDropQuery));
            listBox2.AddHandler(RadDragAndDropManager.DragQueryEvent, new EventHandler<DragDropQueryEventArgs>(OnDragQuery));
            listBox2.AddHandler(RadDragAndDropManager.DropInfoEvent, new EventHandler<DragDropEventArgs>(OnDropInfo));
            listBox2.AddHandler(RadDragAndDropManager.DragInfoEvent, new EventHandler<DragDropEventArgs>(OnDragInfo));

            // The check runs synchronously while the window is being built, so construction waits
            // for the HTTP response or failure; the browser is shown and navigated only on a 200
            // status.
            bool isOnline = HTTPConnectionCheck.ConnectionAvailable("http://www.smi-merge.example/AD468x60en.html");
            if (isOnline)
            {
                wb.Visibility = Visibility.Visible;
                wb.Navigate(new Uri("http://www.smi-merge.example/AD468x60en.html"));
            }
            else
            {
                wb.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Runs on the drag source after a completed drop and removes the dragged item from the
        /// list it came from. OnDropInfo inserts it at the target after this, so the item ends up
        /// moved, not copied.
        /// </summary>
        private void OnDragInfo(object sender, DragDropEventArgs e)
        {
            if (e.Options.Status == DragStatus.DropComplete)
            {
                // The source is the dragged ListBoxItem, so its items-control parent is the list
                // it was taken from.
                ItemsControl parent = Telerik.Windows.Controls.ControlExtensions.FindItemsConrolParent(e.Options.Source);
                IList dropTarget = parent.ItemsSource as IList;
                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                // Remove drops the first matching reference. The item is inserted into the target
                // only after this runs, so the list holds it once here.
                dropTarget.Remove(operation.Payload);
            }
        }
        private void OnDropInfo(object sender, DragDropEventArgs e)
        {
            FrameworkElement destination = e.Options.Destination;

            // Hovering over an item draws the cue line at that item's top edge for Before or its
            // bottom edge for After; for example, an item at Y 40 with height 20 puts the cue at
            // 40 or 60.
            if (e.Options.Status == DragStatus.DropPossible && destination is ListBoxItem)
            {
                ListBox target = Telerik.Windows.Controls.ControlExtensions.FindItemsConrolParent(destination) as ListBox;
                // The storyboard and cue element are looked up under the root of the list's
                // control template, so that template must define DropStoryboard as a resource and
                // DropCueElement as a named element.
                FrameworkElement templateRoot = VisualTreeHelper.GetChild(target, 0) as FrameworkElement;
                Storyboard dropCue = templateRoot.FindResource("DropStoryboard") as Storyboard;
                dropCue.Begin();
                FrameworkElement dropCueElement = templateRoot.FindName("DropCueElement") as FrameworkElement;
                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                UIElement parent = VisualTreeHelper.GetParent(destination) as UIElement;
                // The item's position is taken relative to its immediate visual parent, not to the
                // window.
                Point location = destination.TransformToVisual(parent).Transform(new Point());
                double offsetY = operation.DropPosition == DropPosition.Before ? location.Y : location.Y + destination.ActualHeight;
                dropCueElement.RenderTransform = new TranslateTransform() { Y = offsetY };
                e.Handled = true;
            }

            // Hovering over empty list space puts the cue below the last item, at the height of
            // the items panel; if the presenter's first child is not a Panel, the cue keeps its
            // previous offset.
            if (e.Options.Status == DragStatus.DropPossible && destination is ListBox)
            {
                ListBox target = destination as ListBox;
                FrameworkElement templateRoot = VisualTreeHelper.GetChild(target, 0) as FrameworkElement;
                Storyboard dropCue = templateRoot.FindResource("DropStoryboard") as Storyboard;
                dropCue.Begin();
                FrameworkElement dropCueElement = templateRoot.FindName("DropCueElement") as FrameworkElement;
                FrameworkElement itemsPresenterElement = target.GetTemplateChild<FrameworkElement>("ItemsPresenterElement");
                Panel panel = VisualTreeHelper.GetChild(itemsPresenterElement, 0) as Panel;
                if (panel != null)
                {
                    double y = panel.ActualHeight;
                    dropCueElement.RenderTransform = new TranslateTransform() { Y = y };
                }
            }

            // Whenever a drop is refused, resumed or completed, the cue animation is stopped on
            // the list under the pointer, found either directly or as the parent of the item.
            if (e.Options.Status == DragStatus.DropImpossible || e.Options.Status == DragStatus.QueryResumeDrop || e.Options.Status == DragStatus.DropComplete)
            {
                ListBox target = destination as ListBox;
                if (target == null)
                {
                    target = Telerik.Windows.Controls.ControlExtensions.FindItemsConrolParent(e.Options.Destination) as ListBox;
                }
                FrameworkElement templateRoot = VisualTreeHelper.GetChild(target, 0) as FrameworkElement;
                Storyboard dropCue = templateRoot.FindResource("DropStoryboard") as Storyboard;
                dropCue.Stop();
            }
            // The destination item is itself an element of the target collection, so IndexOf finds
            // its slot; with dropIndex 3, Before inserts at 3 and After inserts at 4.
            if (e.Options.Status == DragStatus.DropComplete && destination is ListBoxItem)
            {
                ListBox target = Telerik.Windows.Controls.ControlExtensions.FindItemsConrolParent(e.Options.Destination) as ListBox;
                IList dropTarget = target.ItemsSource as IList;
                int dropIndex = dropTarget.IndexOf(e.Options.Destination);
                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                int insertIndex = operation.DropPosition == DropPosition.Before ? dropIndex : dropIndex + 1;
                dropTarget.Insert(insertIndex, operation.Payload);
                // Selection is queued on the dispatcher so it is applied after this handler
                // returns, not while the drop is still being processed.
                target.Dispatcher.BeginInvoke(new Action(() => target.SelectedIndex = insertIndex));
            }
            // A drop on the list itself, rather than on an item, appends the item at the end.
            if (e.Options.Status == DragStatus.DropComplete && destination is ListBox)
            {
                ListBox target = e.Options.Destination as ListBox;
                IList dropTarget = target.ItemsSource as IList;
                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                dropTarget.Add(operation.Payload);
            }
        }

        private void OnDropQuery(object sender, DragDropQueryEventArgs e)
        {
            FrameworkElement destination = e.Options.Destination;
            // Over an item, the drop is accepted and the half of the item under the pointer
            // decides the position.
            if (e.Options.Status == DragStatus.QueryContinueDrag && destination is ListBoxItem)
            {
                // Hovering over the dragged item itself returns without setting QueryResult or
                // marking the event handled.
                if (e.Options.Source == e.Options.Destination) return;
                Point position = destination.TransformToVisual(Window.GetWindow(destination)).Transform(new Point());
                // For example, an item whose top is at window Y 100 with height 20 and a drag
                // point at Y 108 gives 8 < 10, so the drop goes before it; at Y 115 it goes after.
                bool dropBefore = e.Options.CurrentDragPoint.Y - position.Y < destination.ActualHeight / 2;
                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                operation.DropPosition = dropBefore ? DropPosition.Before : DropPosition.After;
                e.QueryResult = true;
                e.Handled = true;
            }
            // Empty list space is always accepted and DropPosition is left unchanged; OnDropInfo
            // appends in this case and does not read it.
            if (e.Options.Status == DragStatus.QueryContinueDrag && destination is ListBox)
            {
                e.QueryResult = true;
                e.Handled = true;
            }

        }

        private void OnDragQuery(object sender, DragDropQueryEventArgs e)
        {
            // When a drag becomes possible it is accepted, the cue shows the item's DataContext,
            // and the source element is wrapped in a new DragDropOperation that the drop handlers
            // later fill and read.
            if (e.Options.Status == DragStatus.DragPossible)
            {
                FrameworkElement source = e.Options.Source;
                e.QueryResult = true;
                e.Handled = true;
                DragVisualCue dragCue = RadDragAndDropManager.GenerateVisualCue(source);
                dragCue.HorizontalAlignment = HorizontalAlignment.Left;
                dragCue.Content = source.DataContext;
                e.Options.DragCue = dragCue;
                e.Options.Payload = new DragDropOperation() { Payload = source };
            }
            // ValidateStart is accepted with no further condition.
            if (e.Options.Status == DragStatus.ValidateStart)
            {
                e.QueryResult = true;
                e.Handled = true;
            }
        }

        private void listBox1_Drop(object sender, DragEventArgs e)
        {
            // Only shell file drops are handled; any other data format is ignored.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] strData = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                foreach (string s in strData)
                {
                    ListBoxItem item = new ListBoxItem();
                    // The item shows the file name, keeps the full path in ToolTip for the
                    // duplicate check and the merge, and starts with Tag 0.
                    item.Content = System.IO.Path.GetFileName(s);
                    item.ToolTip = s;
                    item.Tag = 0;
                    ObservableCollection<object> dropTarget = listBox1.ItemsSource as ObservableCollection<object>;

                    //중복검사
                    bool bExsist=false;
                    // A file is skipped when an existing item has the same full path, compared
                    // case-sensitively by string.Compare; duplicates within one drop are also
                    // caught, because each added item is already in Items when the next file is
                    // checked.
                    foreach (ListBoxItem existing in listBox1.Items)
                    {
                        if (string.Compare((string)item.ToolTip, (string)existing.ToolTip) == 0)
                        {
                            bExsist = true;
                            break;
                        }
                    }
                    if (bExsist == false)
                    {
                        dropTarget.Add(item);
                    }
                }

                // Re-sorting after each drop keeps the list in name order, which is the order
                // B_Execute_Click pairs files in.
                ListSort(listBox1);
            }
        }

        /// <summary>
        /// Double-clicking the link label opens the site's home page through the shell.
        /// </summary>
        private void L_link_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.smi-merge.example");
        }

        private void B_Folder_Click(object sender, RoutedEventArgs e)
        {
            // The dialog comes from Windows Forms, and the text box changes only when the user
            // confirms with OK.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "Select Output Folder";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                TB_OutputFolder.Text = dialog.SelectedPath;
            }
        }


        private void Window_Closed(object sender, EventArgs e)
        {
            // The default "result" folder itself is never saved: isfirst_st is set again, so later
            // starts use the current directory default.
            if (string.Compare(TB_OutputFolder.Text, System.IO.Directory.GetCurrentDirectory() + @"\result") == 0)
            {
                Properties.Settings.Default.isfirst_st = true;
                Properties.Settings.Default.Save();
                return;
            }
            // Any other folder is stored and isfirst_st is cleared, so Window_Loaded restores that
            // folder on the next start.
            Properties.Settings.Default.isfirst_st = false;
            Properties.Settings.Default.OutputFolder_st = TB_OutputFolder.Text;
            Properties.Settings.Default.Save();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // While isfirst_st is set, the default is a result folder under the current working
            // directory; otherwise the folder saved at the last close is used.
            if (PelveLor.Properties.Settings.Default.isfirst_st)
            {
                TB_OutputFolder.Text = System.IO.Directory.GetCurrentDirectory() + @"\result";
            }
            else
            {
                TB_OutputFolder.Text = Properties.Settings.Default.OutputFolder_st;
            }
        }

        /// <summary>
        /// Mirrors listBox1_Drop for the second list: files are deduplicated by full path and the
        /// list is re-sorted afterwards.
        /// </summary>
        private void listBox2_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] strData = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                foreach (string s in strData)
                {
                    ListBoxItem item = new ListBoxItem();
                    item.Content = System.IO.Path.GetFileName(s);
                    item.ToolTip = s;
                    item.Tag = 0;
                    ObservableCollection<object> dropTarget = listBox2.ItemsSource as ObservableCollection<object>;

                    //중복검사
                    bool bExsist = false;
                    foreach (ListBoxItem existing in listBox2.Items)
                    {
                        if (string.Compare((string)item.ToolTip, (string)existing.ToolTip) == 0)
                        {
                            bExsist = true;
                            break;
                        }
                    }
                    if (bExsist == false)
                    {
                        dropTarget.Add(item);
                    }
                }

                ListSort(listBox2);
            }
        }

        private void B_RemoveAll1_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<object> dropTarget = listBox1.ItemsSource as ObservableCollection<object>;
            dropTarget.Clear();
        }

        private void B_RemoveAll2_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<object> dropTarget = listBox2.ItemsSource as ObservableCollection<object>;
            dropTarget.Clear();
        }

        private void B_Remove1_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<object> dropTarget = listBox1.ItemsSource as ObservableCollection<object>;
            // Removes selected items one at a time until none are left selected; each removal also
            // deselects that item, and SelectedItem then reports another still-selected item.
            while (listBox1.SelectedItems.Count > 0)
            {
                dropTarget.Remove(listBox1.SelectedItem);
            }
        }

        private void B_Remove2_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<object> dropTarget = listBox2.ItemsSource as ObservableCollection<object>;
            while (listBox2.SelectedItems.Count > 0)
            {
                dropTarget.Remove(listBox2.SelectedItem);
            }
        }
        private void OpenExplorer()
        {
            System.Diagnostics.Process myProcess = new System.Diagnostics.Process();
            string filename = TB_OutputFolder.Text;
            // Starting a folder that does not exist throws, so nothing opens before a merge has
            // made it.
            if (!System.IO.Directory.Exists(filename)) return;
            // The folder path is passed as the file to start, so the shell opens the folder
            // itself.
            myProcess.StartInfo.FileName = filename;
            myProcess.Start();
        }
        /// <summary>
        /// Rebuilds the list in name order with new ListBoxItem instances, which drops any "[Done]"
        /// or "[Failed]" suffixes and Tag values.
        /// </summary>
        private void ListSort(ListBox data)
        {
            List<MyObject> sortList = new List<MyObject>();

            foreach (ListBoxItem item in data.Items)
            {
                // Each item is reduced to its path and name, so the data is copied out before the
                // collection is cleared below.
                sortList.Add(new MyObject(System.IO.Path.GetFileName(item.ToolTip as string), item.ToolTip as string));
            }
            // List.Sort uses MyObject.CompareTo to order by file name; the sort is not stable, so
            // entries with equal names may come out in either order.
            sortList.Sort();
            //clear
            ObservableCollection<object> dropTarget = data.ItemsSource as ObservableCollection<object>;
            // Clearing and re-adding replaces every item object, so any selection in the list is
            // lost as well.
            dropTarget.Clear();

            foreach (var obj in sortList)
            {
                ListBoxItem newItem = new ListBoxItem();
                newItem.Content = obj.Content;
                newItem.ToolTip = obj.Tooltip;
                newItem.Tag = 0;
                dropTarget.Add(newItem);
            }
        }

        private void B_Execute_Click(object sender, RoutedEventArgs e)
        {
            // Files are paired by position, so both lists must hold the same number of items;
            // otherwise an error box is shown and nothing is merged.
            if (listBox1.Items.Count != listBox2.Items.Count)
            {
                MessageBox.Show("자막 파일의 갯수가 같지 않습니다.", "Error");
                return;
            }

            //merge
            for (int i = 0; i < listBox2.Items.Count; i++)
            {
                ListBoxItem item1 = (ListBoxItem)this.listBox1.Items[i];
                ListBoxItem item2 = (ListBoxItem)this.listBox2.Items[i];
                // The i-th path of each list goes to SMIMerge.Instance.DoMerge together with the
                // output folder and the first radio button's state, and its boolean result picks
                // the label.
                bool bDone = SMIMerge.Instance.DoMerge((string)item1.ToolTip, (string)item2.ToolTip, TB_OutputFolder.Text,(bool)radioButton1.IsChecked);
                if (bDone)
                {
                    // Labels are rebuilt from the path on each run, so running again replaces an
                    // earlier suffix instead of adding another.
                    item1.Content = System.IO.Path.GetFileName((string)item1.ToolTip) + " [Done]";
                    item2.Content = System.IO.Path.GetFileName((string)item2.ToolTip) + " [Done]";
                }
                else
                {
                    item1.Content = System.IO.Path.GetFileName((string)item1.ToolTip) + " [Failed]";
                    item2.Content = System.IO.Path.GetFileName((string)item2.ToolTip) + " [Failed]";
                }
            }
            // Opens the output folder after all pairs run, whether each one succeeded or failed, once
            // it exists.
            OpenExplorer();
        }


    }
}
