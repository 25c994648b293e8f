using System;
using System.Windows.Forms;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Reports every control in the tree under a root control: after <see cref="Init"/>,
    /// ControlAdded is raised for each control already there and for each one added later at
    /// any depth, ControlRemoved for each one taken out. Dispose stops the observation.
    /// </summary>
    public class ControlTreeObserver : IDisposable
    {
        private readonly Control _root;
        private bool _initialized;

        public ControlTreeObserver(Control root)
        {
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }
            _root = root;
        }

        public event ControlEventHandler ControlAdded;

        public event ControlEventHandler ControlRemoved;

        public void Init()
        {
            if (!_initialized)
            {
                _initialized = true;
                // The root is watched but never reported itself; only the controls under it are. A
                // second Init does nothing.
                Attach(_root, false);
            }
        }

        public void Dispose()
        {
            if (_initialized)
            {
                _initialized = false;
                // Resetting the flag lets a later Init attach again.
                Detach(_root, false);
            }
        }

        private void Attach(Control control, bool report)
        {
            // Each control in the tree gets the handlers, so additions at any depth are seen.
            control.ControlAdded += HandleControlAdded;
            control.ControlRemoved += HandleControlRemoved;
            if (report && ControlAdded != null)
            {
                ControlAdded(this, new ControlEventArgs(control));
            }
            // A parent is reported before its children, and an added control brings its whole
            // subtree.
            foreach (Control child in control.Controls)
            {
                Attach(child, true);
            }
        }

        private void Detach(Control control, bool report)
        {
            control.ControlAdded -= HandleControlAdded;
            control.ControlRemoved -= HandleControlRemoved;
            // Children are reported before their parent, the reverse of Attach.
            foreach (Control child in control.Controls)
            {
                Detach(child, true);
            }
            if (report && ControlRemoved != null)
            {
                ControlRemoved(this, new ControlEventArgs(control));
            }
        }

        private void HandleControlAdded(object sender, ControlEventArgs e)
        {
            Attach(e.Control, true);
        }

        private void HandleControlRemoved(object sender, ControlEventArgs e)
        {
            Detach(e.Control, true);
        }
    }
}
