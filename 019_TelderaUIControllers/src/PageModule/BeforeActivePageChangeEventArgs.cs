using System;
using Teldera.Utility;

namespace Teldera.UI.Controllers.PageModule
{
   /// <summary>
   /// Contains event data sent before the active page changes.
   /// </summary>
   public class BeforeActivePageChangeEventArgs : EventArgs
   {
      private readonly Page _oldActivePage;
      private readonly Page _newActivePage;
      /// <summary>
      /// Starts false, so a change goes ahead unless a handler sets this.
      /// </summary>
      private bool _cancelActivePageChange;

      /// <summary>
      /// Creates a new instance of the <see cref="BeforeActivePageChangeEventArgs" /> class.
      /// </summary>
      /// <param name="oldActivePage">
      /// The <see cref="Page" /> object that will be replaced.
      /// </param>
      /// <param name="newActivePage">
      /// The <see cref="Page" /> object that will be shown.
      /// </param>
      public BeforeActivePageChangeEventArgs (Page oldActivePage, Page newActivePage)
      {
         // Both pages are required; no null check is needed in handlers.
         ArgumentValidator.ValidateNotNull (oldActivePage, "oldActivePage");
         ArgumentValidator.ValidateNotNull (newActivePage, "newActivePage");
         _oldActivePage = oldActivePage;
         _newActivePage = newActivePage;
      }

      /// <summary>
      /// Gets the old <see cref="Page" /> object that will be replaced.
      /// </summary>
      public Page OldActivePage
      {
         get
         {
            return _oldActivePage;
         }
      }

      /// <summary>
      /// Gets the new <see cref="Page" /> object that will be shown.
      /// </summary>
      public Page NewActivePage
      {
         get
         {
            return _newActivePage;
         }
      }

      /// <summary>
      /// Gets or sets a value that indicates whether the new page should no longer be added in the browsing history.
      /// </summary>
      /// <returns>
      ///   <see langword="true" /> if the event handler should cancel setting up the new page; otherwise, <see langword="false" />.
      /// </returns>
      public bool CancelActivePageChange
      {
         // Handlers set this to true to stop the new page being set up; the value is read after
         // the handlers have run.
         get
         {
            return _cancelActivePageChange;
         }
         set
         {
            _cancelActivePageChange = value;
         }
      }
   }
}
