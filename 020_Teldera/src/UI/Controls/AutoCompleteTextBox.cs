/*
 * Suggests completions for the word being typed and reports when typing pauses. Each non-silent
 * text change restarts a one-shot timer, whose tick raises TextChangeCompleted, and rebuilds the
 * drop-down from the choices whose text starts with the current word, ignoring case. The drop-down
 * is a separate borderless form placed under the box; while it shows, arrow keys move the
 * selection and Enter or Tab take it, replacing the current word through SetTextSilent so the
 * change does not reopen the list. In multi-word mode the current word starts after the last match
 * of WordSeparatorPattern.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Text box that offers the choices starting with the typed word in a drop-down and raises
    /// <see cref="TextChangeCompleted"/> once typing has paused for
    /// <see cref="TextChangeCompletionDelay"/> milliseconds. In multi-word mode only the word
    /// after the last separator is completed.
    /// </summary>
    public class AutoCompleteTextBox : TextBox
    {
        /// <summary>
        /// Restarted on every non-silent change, so its tick comes only after typing has paused for
        /// the full delay; the tick stops the timer, so it fires once per pause.
        /// </summary>
        private readonly Timer _completionTimer = new Timer();
        private readonly PopupForm _popup = new PopupForm();
        private readonly ListBox _choiceList = new ListBox();
        private IList<AutoCompleteChoice> _choices = new List<AutoCompleteChoice>();
        /// <summary>
        /// True only while SetTextSilent is assigning Text, so OnTextChanged can skip timer and
        /// drop-down.
        /// </summary>
        private bool _silent;

        public AutoCompleteTextBox()
        {
            // These match the DefaultValue attributes below, so the designer sees them as
            // unchanged.
            TextChangeCompletionDelay = 250;
            FocusOnMouseEnter = true;
            DropDownWidth = 0;
            WordSeparator = " ";
            WordSeparatorPattern = @"\s+";

            _completionTimer.Tick += delegate
            {
                _completionTimer.Stop();
                OnTextChangeCompleted(EventArgs.Empty);
            };

            _choiceList.Dock = DockStyle.Fill;
            // Lets the list fill exactly the popup height computed in OfferCompletions instead of
            // snapping to whole rows.
            _choiceList.IntegralHeight = false;
            _choiceList.DisplayMember = "DisplayText";
            // Clicking a row takes it, like Enter or Tab.
            _choiceList.MouseClick += delegate { TakeCompletion(); };
            _popup.Controls.Add(_choiceList);
        }

        [Category("Teldera"), Description("Fired when text change (by the user or programmatic) is completed.")]
        public event EventHandler TextChangeCompleted;

        [Category("Teldera"), Description("Fired when a choice was taken from the drop-down.")]
        public event EventHandler AutoCompletionDone;

        [DefaultValue(250)]
        public int TextChangeCompletionDelay { get; set; }

        [DefaultValue(true)]
        public bool FocusOnMouseEnter { get; set; }

        /// <summary>Width of the drop-down; 0 or less takes the width of the text box.</summary>
        [DefaultValue(0)]
        public int DropDownWidth { get; set; }

        [DefaultValue(false)]
        public bool MultiWordMode { get; set; }

        /// <summary>Text put between words in multi-word mode.</summary>
        public string WordSeparator { get; set; }

        /// <summary>Pattern that separates words in multi-word mode.</summary>
        public string WordSeparatorPattern { get; set; }

        /// <summary>The choices as plain strings.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<string> AllChoices
        {
            get
            {
                // A new list on each call: editing it does not change the choices.
                List<string> result = new List<string>();
                foreach (AutoCompleteChoice choice in _choices)
                {
                    result.Add(choice.DisplayText);
                }
                return result;
            }
            set
            {
                // Null becomes no choices and empty strings are dropped; {"red", "", "blue"}
                // yields two choices.
                List<AutoCompleteChoice> choices = new List<AutoCompleteChoice>();
                if (value != null)
                {
                    foreach (string text in value)
                    {
                        if (!string.IsNullOrEmpty(text))
                        {
                            choices.Add(new AutoCompleteChoice(text));
                        }
                    }
                }
                _choices = choices;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<AutoCompleteChoice> AllChoiceObjects
        {
            get { return _choices; }
            // The list is stored as given, so later edits by the caller change the offered
            // choices; null becomes an empty list.
            set { _choices = value ?? new List<AutoCompleteChoice>(); }
        }

        /// <summary>The data of the choice whose text equals the current text, or null.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object CurrentTextObject
        {
            get
            {
                // Returns the first choice whose text equals the whole text, ignoring case.
                foreach (AutoCompleteChoice choice in _choices)
                {
                    if (string.Equals(choice.DisplayText, Text, StringComparison.OrdinalIgnoreCase))
                    {
                        return choice.ChoiceObject;
                    }
                }
                return null;
            }
        }

        /// <summary>The drop-down that lists the matching choices.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Form AutoCompletePopup
        {
            get { return _popup; }
        }

        /// <summary>Sets the text without offering completions or raising TextChangeCompleted.</summary>
        public void SetTextSilent(string text)
        {
            // The finally restores the flag even if assigning Text throws, so later typing is not
            // silenced.
            _silent = true;
            try
            {
                Text = text;
            }
            finally
            {
                _silent = false;
            }
        }

        protected virtual void OnTextChangeCompleted(EventArgs e)
        {
            if (TextChangeCompleted != null)
            {
                TextChangeCompleted(this, e);
            }
        }

        protected virtual void OnAutoCompletionDone(EventArgs e)
        {
            if (AutoCompletionDone != null)
            {
                AutoCompletionDone(this, e);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // The base call comes first, so TextChanged handlers run even for silent changes.
            base.OnTextChanged(e);

            if (_silent)
            {
                return;
            }

            // Stopping and starting resets the countdown. The interval is at least 1 because a
            // Windows Forms timer rejects values below 1; a delay of 0 becomes 1 ms.
            _completionTimer.Stop();
            _completionTimer.Interval = Math.Max(1, TextChangeCompletionDelay);
            _completionTimer.Start();

            OfferCompletions();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            if (FocusOnMouseEnter && !Focused)
            {
                Focus();
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Tab and Enter normally go to form navigation; claiming them while the popup shows
            // lets OnKeyDown use them to take a completion. With the popup hidden, Tab moves focus
            // as usual.
            return (_popup.Visible && (keyData == Keys.Tab || keyData == Keys.Enter)) || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (_popup.Visible)
            {
                switch (e.KeyCode)
                {
                    case Keys.Down:
                        // Down stops at the last row and Up at the first, so the selection never
                        // leaves the list.
                        _choiceList.SelectedIndex = Math.Min(_choiceList.SelectedIndex + 1, _choiceList.Items.Count - 1);
                        e.Handled = true;
                        break;
                    case Keys.Up:
                        _choiceList.SelectedIndex = Math.Max(_choiceList.SelectedIndex - 1, 0);
                        e.Handled = true;
                        break;
                    case Keys.Enter:
                    case Keys.Tab:
                        TakeCompletion();
                        e.Handled = true;
                        // SuppressKeyPress keeps the key from reaching KeyPress, so no character
                        // is typed for it.
                        e.SuppressKeyPress = true;
                        break;
                    case Keys.Escape:
                        _popup.Hide();
                        e.Handled = true;
                        break;
                }
            }

            // The base runs after the popup keys are handled, so KeyDown subscribers see Handled
            // already set.
            base.OnKeyDown(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);

            // If focus moved into the list, for example by a click, the popup stays open so the
            // click can take the choice.
            if (!_choiceList.Focused)
            {
                _popup.Hide();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The popup is a separate form, not a child control, so it is disposed here; the
                // list inside it goes with it.
                _completionTimer.Dispose();
                _popup.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>Start of the word being completed.</summary>
        private int CurrentWordStart()
        {
            // Outside multi-word mode the whole text is the word.
            if (!MultiWordMode || string.IsNullOrEmpty(WordSeparatorPattern))
            {
                return 0;
            }

            // The word starts after the last separator match: "red  gr" with \s+ matches at 3 with
            // length 2, so the word is "gr". A trailing separator, as in "red ", leaves an empty
            // word and so no choices.
            int start = 0;
            foreach (Match match in Regex.Matches(Text, WordSeparatorPattern))
            {
                start = match.Index + match.Length;
            }
            return start;
        }

        private void OfferCompletions()
        {
            string word = Text.Substring(CurrentWordStart());

            _choiceList.BeginUpdate();
            _choiceList.Items.Clear();
            // An empty word offers nothing, so clearing the box closes the popup.
            if (word.Length > 0)
            {
                foreach (AutoCompleteChoice choice in _choices)
                {
                    if (choice.DisplayText.StartsWith(word, StringComparison.OrdinalIgnoreCase) && choice.DisplayText.Length > 0)
                    {
                        _choiceList.Items.Add(choice);
                    }
                }
            }
            _choiceList.EndUpdate();

            // Also hidden when the only match is the word itself: typing "Blue" with the single
            // choice "blue" offers nothing.
            if (_choiceList.Items.Count == 0 || (_choiceList.Items.Count == 1 && string.Equals(((AutoCompleteChoice)_choiceList.Items[0]).DisplayText, word, StringComparison.OrdinalIgnoreCase)))
            {
                _popup.Hide();
                return;
            }

            // The first row is preselected so Enter takes the top match.
            _choiceList.SelectedIndex = 0;
            // Left and Bottom are in the parent's coordinates, so the parent converts them to the
            // screen point just under the box.
            Point location = Parent != null ? Parent.PointToScreen(new Point(Left, Bottom)) : new Point(0, 0);
            // At most 8 rows are shown; 12 matches with rows 13 pixels high give 8 × 13 + 4 = 108
            // pixels.
            int rows = Math.Min(_choiceList.Items.Count, 8);
            _popup.Bounds = new Rectangle(location, new Size(DropDownWidth > 0 ? DropDownWidth : Width, rows * _choiceList.ItemHeight + 4));
            if (!_popup.Visible)
            {
                _popup.Show();
            }
        }

        /// <summary>Replaces the current word with the selected choice.</summary>
        private void TakeCompletion()
        {
            // With no selected row the popup only closes and the text is left as it is.
            AutoCompleteChoice choice = _choiceList.SelectedItem as AutoCompleteChoice;
            _popup.Hide();

            if (choice == null)
            {
                return;
            }

            // Keeps the text before the word: "red gr" taking "green" in multi-word mode becomes
            // "red green " with the separator appended, ready for the next word.
            string text = Text.Substring(0, CurrentWordStart()) + choice.DisplayText + (MultiWordMode ? WordSeparator : string.Empty);
            // Set silently so the popup does not reopen; the events are then raised explicitly,
            // AutoCompletionDone first, without waiting for the timer.
            SetTextSilent(text);
            // Moves the caret to the end of the new text.
            SelectionStart = text.Length;
            SelectionLength = 0;

            OnAutoCompletionDone(EventArgs.Empty);
            OnTextChangeCompleted(EventArgs.Empty);
        }

        /// <summary>Borderless drop-down that does not take the focus from the text box.</summary>
        private class PopupForm : Form
        {
            public PopupForm()
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                // TopMost keeps the drop-down above the form that holds the text box.
                TopMost = true;
            }

            /// <summary>
            /// Shown without activation, the drop-down leaves keyboard focus and the caret in the
            /// text box while the user keeps typing.
            /// </summary>
            protected override bool ShowWithoutActivation
            {
                get { return true; }
            }
        }
    }
}
