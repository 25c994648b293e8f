/*
 * Tests for the WinForms view, model and custom controls, run on the test thread with a
 * hand-driven message loop. Pump runs Application.DoEvents until a condition holds or a timeout
 * passes. Raise calls a control's protected event method by reflection, so a control reacts as it
 * would to real mouse input. Dialogs shown modally are driven by WinForms timers whose ticks run
 * inside the dialog's own message loop. Small private subclasses expose protected members or give
 * the generic list classes a concrete row type.
 */
namespace Teldera.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Teldera.Entities;
    using Teldera.UI.Controls;
    using Teldera.UI.Controls.Custom;
    using Teldera.UI.Framework;
    using Teldera.UI.Resources;
    using Xunit;
    using View = Teldera.UI.Framework.View;

    /// <summary>The window framework (022) and the controls (020, 021); run under Xvfb.</summary>
    public class UiFrameworkTests
    {
        /// <summary>
        /// Returns when done is true or the timeout has passed, without failing; a condition of
        /// false just pumps for the whole timeout.
        /// </summary>
        private static void Pump(Func<bool> done, int timeoutMs = 3000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < timeoutMs)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The method name must be a non-public instance method of Control taking one argument,
        /// e.g. "OnMouseDown".
        /// </summary>
        private static void Raise(Control control, string method, EventArgs e)
        {
            // Invoking the base MethodInfo dispatches virtually, so a control's override of the
            // method runs.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        [Fact]
        public void ViewIsCreatedAndShownAsTheApplicationDoesIt()
        {
            var model = new Model(null);
            var view = new View();
            try
            {
                // The same windows and tray icon the application shows, shown in that order, then
                // pumped 300 ms so they finish showing.
                view.SidebarSliver.Show();
                view.Sidebar.Show();
                view.SystemTrayItems.Icon.Visible = true;
                view.OptionsDialog.Show();
                Pump(() => false, 300);

                // A model built with null settings exposes an empty ViewSettings, not null.
                Assert.Empty(model.ViewSettings);
                Assert.True(view.SidebarSliver.Visible && view.Sidebar.Visible && view.OptionsDialog.Visible);
                Assert.Contains(view.Sidebar.MenuItems.OptionsToolStripMenuItem, view.Sidebar.MenuItems.FileToolStripMenuItem.DropDownItems.Cast<ToolStripItem>());
                Assert.Contains(view.Sidebar.MenuItems.AboutTelderaToolStripMenuItem, view.Sidebar.MenuItems.HelpToolStripMenuItem.DropDownItems.Cast<ToolStripItem>());
                Assert.Same(view.Sidebar, view.Sidebar.PagePanel.Parent);
                Assert.True(view.Sidebar.TabControl.Visible && view.Sidebar.PagePanel.Height > 0 && view.Sidebar.TabControl.Height > 0);
                Assert.NotNull(view.Sidebar.ContextMenu);
            }
            finally
            {
                // Each window and the tray icon are disposed by hand, so none stays open for later
                // tests.
                view.OptionsDialog.Dispose();
                view.SystemTrayItems.Icon.Dispose();
                view.Sidebar.Dispose();
                view.SidebarSliver.Dispose();
            }
        }

        [Fact]
        public void ModelKeepsAutoFocusSuspendedUntilEveryResumeAndReportsSidebarChanges()
        {
            var model = new Model(new Dictionary<string, object> { { "k", 1 } });
            // Suspensions are counted: after two suspends the first resume leaves it suspended and
            // only the second ends it.
            model.SuspendAutoFocusSwitch();
            model.SuspendAutoFocusSwitch();
            model.ResumeAutoFocusSwitch();
            Assert.True(model.IsAutoFocusSwitchSuspended);
            model.ResumeAutoFocusSwitch();
            Assert.False(model.IsAutoFocusSwitchSuspended);

            int changes = 0;
            model.Sidebar.IsExpandedChanged += delegate { changes++; };
            // Setting the same value again raises no second event, so the count is 1.
            model.Sidebar.IsExpanded = true;
            model.Sidebar.IsExpanded = true;
            Assert.Equal(1, changes);
            // The dictionary given to the constructor is the one read back through ViewSettings.
            Assert.Equal(1, model.ViewSettings["k"]);
        }

        [Fact]
        public void TabControlAddsRemovesAndActivatesTabsByKey()
        {
            using (var tabs = new CustomDrawTabControl { Size = new Size(300, 400) })
            {
                var changes = new List<string>();
                tabs.ActiveTabChanged += delegate { changes.Add(tabs.ActiveTabKey); };
                var first = new Panel();
                var second = new Panel();

                // The first tab added becomes active and raises ActiveTabChanged, hence "first" is
                // the first entry in changes.
                tabs.AddTab((o, e) => { }, first, "first");
                tabs.AddTab((o, e) => { }, second, "second");
                Assert.Equal("first", tabs.ActiveTabKey);

                tabs.ActiveTabKey = "second";
                Assert.True(second.Visible && !first.Visible);

                tabs.RemoveTab("second");
                // Removing the active tab activates the remaining one, which raises one more
                // change back to "first".
                Assert.Equal(new[] { "first", "second", "first" }, changes);
                Assert.True(first.Visible);
            }
        }

        /// <summary>
        /// Exposes the protected OnKeyDown so keys can be sent without a real keyboard.
        /// </summary>
        private class KeyedAutoCompleteTextBox : AutoCompleteTextBox
        {
            public void Press(Keys key)
            {
                OnKeyDown(new KeyEventArgs(key));
            }
        }

        [Fact]
        public void AutoCompleteTextBoxOffersMatchingChoicesAndTakesTheSelectedOne()
        {
            using (var form = new Form())
            {
                // Choices are matched against the text; "alp" matches alpha and alphabet, listed
                // in the order of AllChoices.
                var box = new KeyedAutoCompleteTextBox { AllChoices = new[] { "alpha", "beta", "alphabet" } };
                form.Controls.Add(box);
                form.Show();
                bool done = false;
                box.AutoCompletionDone += delegate { done = true; };

                box.Text = "alp";
                var list = (ListBox)box.AutoCompletePopup.Controls[0];
                Assert.True(box.AutoCompletePopup.Visible);
                Assert.Equal(new[] { "alpha", "alphabet" }, list.Items.Cast<AutoCompleteChoice>().Select(c => c.DisplayText));

                // One Down lands on the second choice, so the first is selected when the list
                // opens; Enter takes it, raises AutoCompletionDone and hides the list.
                box.Press(Keys.Down);
                box.Press(Keys.Enter);
                Assert.Equal("alphabet", box.Text);
                Assert.True(done);
                Assert.False(box.AutoCompletePopup.Visible);
            }
        }

        private static DialogResult ShowInputBox(bool valueRequired, Action<TextBox, Button> act, ref string value)
        {
            // InputBox.Show blocks in its own message loop; this timer's ticks run inside it and
            // act on the box once it is visible.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate
            {
                InputBox box = Application.OpenForms.OfType<InputBox>().FirstOrDefault();
                if (box != null && box.Visible)
                {
                    // Stopped before act so the action runs only once.
                    timer.Stop();
                    act((TextBox)box.Controls["valueTextBox"], (Button)box.Controls["okayButton"]);
                }
            };
            timer.Start();
            // Controls["valueTextBox"] and Controls["okayButton"] search only direct children by
            // name, so both must sit directly on the box.
            DialogResult result = InputBox.Show(null, "New Name", "rename", valueRequired, ref value);
            timer.Dispose();
            return result;
        }

        [Fact]
        public void InputBoxReturnsTheTypedTextAndRefusesAnEmptyRequiredValue()
        {
            string value = "old";
            Assert.Equal(DialogResult.OK, ShowInputBox(true, (text, ok) => { text.Text = "new"; ok.PerformClick(); }, ref value));
            Assert.Equal("new", value);

            bool okEnabled = true;
            value = "old";
            // With a required value, clearing the text disables OK; closing the box then gives
            // Cancel.
            Assert.Equal(DialogResult.Cancel, ShowInputBox(true, (text, ok) =>
            {
                text.Text = string.Empty;
                okEnabled = ok.Enabled;
                ok.FindForm().Close();
            }, ref value));
            Assert.False(okEnabled);

            okEnabled = true;
            value = string.Empty;
            // An empty starting value leaves OK disabled from the start.
            ShowInputBox(true, (text, ok) => { okEnabled = ok.Enabled; ok.FindForm().Close(); }, ref value);
            Assert.False(okEnabled);
        }

        [Fact]
        public void SearchTextBoxRaisesTextChangeCompletedOnceTheDelayHasPassed()
        {
            using (var form = new Form())
            {
                var search = new SearchTextBox();
                form.Controls.Add(search);
                form.Show();
                int completed = 0;
                search.GhostIconTextBox.TextChangeCompleted += delegate { completed++; };

                var watch = Stopwatch.StartNew();
                // Setting the text does not raise TextChangeCompleted at once; it comes later,
                // only while messages are pumped.
                search.GhostIconTextBox.TextBox.Text = "invoice";
                Assert.Equal(0, completed);
                Pump(() => completed > 0);

                Assert.Equal(1, completed);
                // The event arrives no sooner than 200 ms after the text changed, and only once.
                Assert.True(watch.ElapsedMilliseconds >= 200);
                Assert.Equal("invoice", search.GhostIconTextBox.RealText);
            }
        }

        private class TestRow : BaseLightweightListViewRow<string>
        {
            public TestRow(int index, ToolTip toolTip, IList<ListViewColumn> columns) : base(index, toolTip, columns)
            {
            }
        }

        private class TestRowCollection : BaseListViewRowCollection<string, TestRow>
        {
            /// <summary>
            /// Rows share the collection's ToolTip.
            /// </summary>
            protected override TestRow CreateRow(int index, IList<ListViewColumn> columns)
            {
                return new TestRow(index, ToolTip, columns);
            }

            /// <summary>
            /// Called for rows the collection drops; the test sees it when Count goes from 3 to 1.
            /// </summary>
            protected override void DisposeRow(TestRow row)
            {
                row.Dispose();
            }
        }

        [Fact]
        public void RowCollectionCreatesRowsLaysOutColumnsAndResizesThemByDividerDrag()
        {
            using (var parent = new Panel { Size = new Size(400, 200) })
            {
                var rows = new TestRowCollection { ColumnsResizable = true, RowHeight = 20 };
                parent.Controls.Add(rows.DividerDragControl);
                // Column widths are weighted 1 : 1 : 2 across the row width.
                rows.Columns = new List<ListViewColumn>
                {
                    new ListViewColumn(ListViewColumnType.RichLabel, 1),
                    new ListViewColumn(ListViewColumnType.Image, 1),
                    new ListViewColumn(ListViewColumnType.RichLabel, 2)
                };
                rows.RowWidth = 400;
                int created = 0, resized = 0;
                rows.RowCreated += delegate { created++; };
                rows.ColumnsResized += delegate { resized++; };

                rows.Count = 3;
                Assert.Equal(3, created);
                // The widths add to 394, and column 1 starting at x 101 = 98 + 3 shows a 3-pixel
                // gap per divider: 394 + 2 × 3 = 400. 394 split 1 : 1 : 2 gives 98.5, 98.5 and
                // 197, which come out as 98, 99 and 197.
                Assert.Equal(new[] { 98, 99, 197 }, rows.ColumnWidths);
                TestRow row = rows[1];
                parent.Controls.Add(row.RowControl);
                // A column of type Image is drawn by a LightweightImageControl.
                Assert.Equal(new Rectangle(101, 0, 99, 20), row.ColumnControls[1].Bounds);
                Assert.IsType<LightweightImageControl>(row.ColumnControls[1]);

                // drag the first divider (x 98..100) 20 pixels to the right
                Raise(row.RowControl, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 99, 5, 0));
                Raise(row.RowControl, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 119, 5, 0));

                Assert.Equal(1, resized);
                // The first column grows by the 20 pixels dragged, 98 to 118. The others share the
                // remaining 276 in their 1 : 2 ratio, giving 92 and 184, and the bounds move to x
                // 121 = 118 + 3. ColumnsResized is raised once.
                Assert.Equal(new[] { 118, 92, 184 }, rows.ColumnWidths);
                Assert.Equal(new Rectangle(121, 0, 92, 20), row.ColumnControls[1].Bounds);

                // Shrinking Count to 1 disposes row 1 through DisposeRow.
                rows.Count = 1;
                Assert.True(row.IsDisposed);
            }
        }

        private static int CountPixels(Bitmap bitmap, Color color)
        {
            int count = 0;
            for (int x = 0; x < bitmap.Width; x++)
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    Color pixel = bitmap.GetPixel(x, y);
                    // Each channel may differ by up to 39 from the wanted color, so anti-aliased
                    // text pixels still count.
                    if (Math.Abs(pixel.R - color.R) < 40 && Math.Abs(pixel.G - color.G) < 40 && Math.Abs(pixel.B - color.B) < 40)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        [Fact]
        public void TagViewRowsHighlightTheSearchWord()
        {
            var rows = new TagViewRowCollection();
            rows.RowWidth = 200;
            rows.Count = 1;
            TagViewRow row = rows[0];
            row.Item = new TagViewItem(new Tag("Invoices"));
            Assert.Equal("Invoices", row.NameLabel.Text);

            // Counts highlight-colored pixels in the row drawn to a 200×20 bitmap.
            Func<int> highlighted = () =>
            {
                using (var bitmap = new Bitmap(200, 20))
                {
                    row.RowControl.DrawToBitmap(bitmap, new Rectangle(0, 0, 200, 20));
                    return CountPixels(bitmap, Colors.GenericListView.TextHightlight);
                }
            };
            // No key word, no highlight; the key word "voice" matches inside "Invoices" and must
            // bring highlight pixels.
            Assert.Equal(0, highlighted());
            row.NameLabel.KeyWord = "voice";
            Assert.True(highlighted() > 0);
            rows.Count = 0;
        }

        [Fact]
        public void WaitDialogRunsItsOperationOnAWorkerThreadUntilTheOperationClosesIt()
        {
            // With this switched on, a control touched from a thread other than its own throws, so
            // the Close from the worker below runs under that check; it is a static setting, reset
            // at the end.
            Control.CheckForIllegalCrossThreadCalls = true; // as Entry sets it for the program
            using (var dialog = new WaitDialog("Rename", "Renaming..."))
            {
                int uiThread = Thread.CurrentThread.ManagedThreadId, workerThread = uiThread;
                // The operation runs on another thread, reports a failure and closes the dialog
                // itself.
                dialog.BackgroundThread += delegate
                {
                    workerThread = Thread.CurrentThread.ManagedThreadId;
                    dialog.OperationFailed = true;
                    dialog.Close();
                };
                // If the operation never closes the dialog, hiding it after 5 s ends ShowDialog,
                // and the time check below then fails.
                var guard = new System.Windows.Forms.Timer { Interval = 5000 };
                guard.Tick += delegate { guard.Stop(); dialog.Hide(); };
                guard.Start();

                var watch = Stopwatch.StartNew();
                dialog.ShowDialog();
                guard.Dispose();

                // Under 4 s means the operation closed the dialog, not the guard timer.
                Assert.True(watch.ElapsedMilliseconds < 4000);
                Assert.NotEqual(uiThread, workerThread);
                Assert.True(dialog.OperationFailed);
            }
            // Restores the static default for other tests in the same process.
            Control.CheckForIllegalCrossThreadCalls = false;
        }

        private class TagListView : BaseGenericListView<TagViewItem, TagViewRow>
        {
            public TagListView() : base(new TagViewRowCollection())
            {
            }
        }

        [Fact]
        public void GenericListViewShowsItsDataSourceAndSelectsClickedRows()
        {
            using (var view = new TagListView { Size = new Size(200, 45) })
            {
                var tags = new System.ComponentModel.BindingList<TagViewItem> { new TagViewItem(new Tag("a")), new TagViewItem(new Tag("b")), new TagViewItem(new Tag("c")) };
                view.DataSource = tags;
                // Rows are made for what fits in the 45-pixel height, not one per item: 3 items
                // give 2 rows.
                Assert.Equal(2, view.RowCollection.Count);
                Assert.Equal("b", view.RowCollection[1].NameLabel.Text);

                // A wheel delta of -120, one notch down, scrolls by one item, so row 1 now shows
                // "c".
                view.HandleMouseWheelEvent(new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
                Assert.Equal("c", view.RowCollection[1].NameLabel.Text);

                // Clicking a row selects the item the row shows at the time, tags[2], not the item
                // first drawn there.
                Raise(view.RowCollection[1].RowControl, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 50, 5, 0));
                Assert.Equal(new[] { tags[2] }, view.SelectedItems);
                Assert.True(view.RowCollection[1].IsSelected);

                // Removing items from the BindingList updates the view without resetting
                // DataSource: one item left, one row showing "c".
                tags.RemoveAt(0);
                tags.RemoveAt(0);
                Assert.Equal(1, view.RowCollection.Count);
                Assert.Equal("c", view.RowCollection[0].NameLabel.Text);
            }
        }

        [Fact]
        public void LightweightControlContainerFollowsItsCollection()
        {
            using (var container = new LightweightControlContainer(new ToolTip()))
            {
                // Adding a control to the collection sets its Parent to the container; Remove and
                // Clear set it back to null.
                var image = new LightweightImageControl();
                var label = new LightweightRichLabel();
                container.LightweightControls.Add(image);
                container.LightweightControls.Add(label);
                Assert.Same(container, image.Parent);

                container.LightweightControls.Remove(image);
                Assert.Null(image.Parent);
                Assert.Same(container, label.Parent);

                container.LightweightControls.Clear();
                Assert.Null(label.Parent);
            }
        }

        [Fact]
        public void LightweightLabelsDrawAtAnOrdinaryWidthAndKeepATipSetByHand()
        {
            // 60 copies of "word" are far wider than the labels, so their text cannot be shown
            // whole.
            string text = string.Join(" ", Enumerable.Repeat("word", 60));
            var lines = new LightweightDoubleLinesRichLabel { Text = text, Bounds = new Rectangle(0, 0, 300, 40) };
            var mail = new Teldera.UI.Controls.LightweightControls.LightweightMailRichLabel { Text = text, Bounds = new Rectangle(0, 40, 300, 60) };
            var byHand = new Teldera.UI.Controls.LightweightControls.LightweightMailRichLabel { Text = text, SetToolTipManually = true, ToolTipText = "by hand", Bounds = new Rectangle(0, 100, 300, 60) };
            using (var container = new LightweightControlContainer(new ToolTip()) { Size = new Size(300, 160) })
            using (var bitmap = new Bitmap(300, 160))
            {
                container.LightweightControls.Add(lines);
                container.LightweightControls.Add(mail);
                container.LightweightControls.Add(byHand);
                // Tooltip text is only set while drawing, which is why the labels are drawn before
                // the tooltips are checked.
                container.DrawToBitmap(bitmap, new Rectangle(0, 0, 300, 160));
            }
            Assert.StartsWith(text, lines.ToolTipText);
            Assert.EndsWith(text, mail.ToolTipText);
            // With SetToolTipManually the text given by hand is kept after drawing.
            Assert.Equal("by hand", byHand.ToolTipText);
        }

        [Fact]
        public void RichLabelListBoxDrawsItsRowsWithTheKeyWord()
        {
            using (var form = new Form { ClientSize = new Size(300, 100) })
            {
                var list = new RichLabelListBox { Dock = DockStyle.Fill, KeyWord = "report", KeyWordColor = Color.Red, SelectionMode = SelectionMode.None };
                list.Items.Add("monthly report");
                // An item can be a string or an array of cells; the second row has a 40-pixel
                // descriptor cell after the text cell.
                list.Items.Add(new[] { new RichLabelCell { Text = "report" }, new RichLabelCell { Text = "pdf", Width = 40, IsDescriptor = true } });
                form.Controls.Add(list);
                form.Show();
                Pump(() => false, 200);

                using (var bitmap = new Bitmap(list.Width, list.Height))
                {
                    list.DrawToBitmap(bitmap, new Rectangle(Point.Empty, list.Size));
                    Assert.True(CountPixels(bitmap, Color.Red) > 0);
                }
                // No tooltip is needed for row 1, whose short text fits.
                Assert.False(list.ShouldShowToolTip(1));
            }
        }
    }
}
