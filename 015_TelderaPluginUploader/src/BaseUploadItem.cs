/*
 * Holds the state of one upload (name, destination, path, flags, status, status link, percent done
 * and collected errors) and raises events so a view can follow it. The Status, StatusLink and
 * PercentDone setters raise their event only when the stored value actually changes, and
 * PercentDone is clamped to 0..MAX_PERCENT_DONE first. Cancelling is only signalled:
 * RaiseUserCancelled fires UserCancelled for whoever handles it. Handlers run synchronously on the
 * thread that sets the property.
 */
using System;
using System.Collections.Generic;
using Teldera.UI.Resources;
using Teldera.Utility;

namespace Teldera.Plugin.Uploader
{
    public class BaseUploadItem
    {
        public const int MAX_PERCENT_DONE = 100;
        private string name;
        private string destination;
        /// <summary>
        /// Created once and never replaced; the Errors getter returns this same list, so callers
        /// record errors by adding to it.
        /// </summary>
        private readonly IList<ErrorInfo> errors = new List<ErrorInfo>();
        private bool canBeCancelled;
        private UploadStatus status;
        /// <summary>
        /// Starts empty rather than null, in line with the setter's refusal of null.
        /// </summary>
        private String statusLink = String.Empty;
        /// <summary>
        /// Backing delegates for the explicit event accessors; each is null until a handler
        /// subscribes, which the On methods check before invoking.
        /// </summary>
        private EventHandler userCancelled;
        private EventHandler statusChanged;
        private EventHandler statusLinkChanged;
        private EventHandler percentDoneChanged;
        private int percentDone;
        private string path;
        private bool deleteOnCompletition;


        public BaseUploadItem()
        {

        }

        public event EventHandler UserCancelled
        {
            add { userCancelled += value; }
            remove { userCancelled -= value; }
        }

        public event EventHandler StatusChanged
        {
            add { statusChanged += value; }
            remove { statusChanged -= value; }
        }

        //Link for status label
        public event EventHandler StatusLinkChanged
        {
            add { statusLinkChanged += value; }
            remove { statusLinkChanged -= value; }
        }

        public event EventHandler PercentDoneChanged
        {
            add { percentDoneChanged += value; }
            remove { percentDoneChanged -= value; }
        }

        public bool HasErrors
        {
            get
            {
                return errors != null && errors.Count > 0;
            }
        }

        public IList<ErrorInfo> Errors
        {
            get
            {
                return errors;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "value");
                name = value;
            }
        }

        public string Destination
        {
            get
            {
                return destination;
            }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "value");
                destination = value;
            }
        }

        public bool CanBeCancelled
        {
            get
            {
                return canBeCancelled;
            }
            set
            {
                canBeCancelled = value;
            }
        }

        public UploadStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                // Validated as an enum constant before the comparison; setting the current status
                // again raises no StatusChanged.
                ArgumentValidator.ValidateEnumConstant(value, "value");
                if (status != value)
                {
                    status = value;
                    OnStatusChanged(EventArgs.Empty);
                }
            }
        }

        //Status link
        public string StatusLink
        {
            get
            {
                return statusLink;
            }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "value");
                // Compares by string value, so assigning an equal string raises no
                // StatusLinkChanged.
                if (statusLink != value)
                {
                    statusLink = value;
                    OnStatusLinkChanged(EventArgs.Empty);
                }
            }
        }

        public int PercentDone
        {
            get
            {
                return percentDone;
            }
            set
            {
                //respect the contracts
                value = Math.Min(value, MAX_PERCENT_DONE);
                // Clamps to 0..100: 130 becomes 100 and -5 becomes 0; the event fires only if the
                // clamped value differs, so 130 when already at 100 raises nothing.
                value = Math.Max(value, 0);

                if (percentDone != value)
                {
                    percentDone = value;
                    OnPercentDoneChanged(EventArgs.Empty);
                }
            }
        }

        public string Path
        {
            get
            {
                return this.path;
            }
            set
            {
                // Stored as given with no validation, unlike Name and Destination.
                path = value;
            }
        }

        public bool DeleteOnCompletion
        {
            get
            {
                return this.deleteOnCompletition;
            }
            set
            {
                deleteOnCompletition = value;
            }
        }

        /// <summary>
        /// Entry point for a view to report that the user asked to cancel; it neither checks
        /// CanBeCancelled nor changes Status.
        /// </summary>
        public void RaiseUserCancelled()
        {
            OnUserCancelled(EventArgs.Empty);
        }

        protected virtual void OnUserCancelled(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");
            if (this.userCancelled != null)
            {
                this.userCancelled(this, e);
            }
        }


        protected virtual void OnStatusChanged(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");
            if (this.statusChanged != null)
            {
                // Raised after the status field is stored, so handlers reading Status see the new
                // value.
                this.statusChanged(this, e);
            }
        }

        protected virtual void OnStatusLinkChanged(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");
            if (this.statusLinkChanged != null)
            {
                this.statusLinkChanged(this, e);
            }
        }
        
        /// <summary>
        /// Called from the PercentDone setter after the field is updated, so handlers see the
        /// clamped new value.
        /// </summary>
        protected virtual void OnPercentDoneChanged(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");
            if (percentDoneChanged != null)
            {
                percentDoneChanged(this, e);
            }
        }
    }
}
