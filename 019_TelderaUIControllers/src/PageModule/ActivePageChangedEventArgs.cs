using System;
using Teldera.Utility;

namespace Teldera.UI.Controllers.PageModule
{
   /// <summary>
   /// Contains event data sent when the active page changes.
   /// </summary>
   public class ActivePageChangedEventArgs : EventArgs
   {
      private readonly Page _lastActivePage;
      private readonly Page _currentActivePage;

      /// <summary>
      /// Creates a new instance of the <see cref="ActivePageChangedEventArgs" /> class.
      /// </summary>
      /// <param name="lastActivePage">
      /// The <see cref="Page" /> object that is last in the view.
      /// </param>
      /// <param name="currentActivePage">
      /// The <see cref="Page" /> object that is currently on view.
      /// </param>
      public ActivePageChangedEventArgs (Page lastActivePage, Page currentActivePage)
      {
         // Both pages are required, so a handler never needs to check for null.
         ArgumentValidator.ValidateNotNull (lastActivePage, "lastActivePage");
         ArgumentValidator.ValidateNotNull (currentActivePage, "currentActivePage");
         _lastActivePage = lastActivePage;
         _currentActivePage = currentActivePage;
      }

      /// <summary>
      /// Gets the last <see cref="Page" /> object in the view.
      /// </summary>
      public Page LastActivePage
      {
         // Holds the page that was showing before the change.
         get
         {
            return _lastActivePage;
         }
      }

      /// <summary>
      /// Gets the current <see cref="Page" /> object that is on view.
      /// </summary>
      public Page CurrentActivePage
      {
         // Holds the page that is showing after the change.
         get
         {
            return _currentActivePage;
         }
      }
   }
}
