/*
 * Opens the options dialog, owned by the sidebar, whenever the sidebar's Options menu item is
 * clicked. Init hooks the click and Dispose unhooks it.
 */
using System;
using System.Collections.Generic;
using Teldera.UI.Framework;

namespace Teldera.UI.Controllers
{
   public class OptionsController : BaseController
   {
      public const string NAME = "OptionsController";

      private static readonly string[] _dependencyControllers = new string[0];

      public OptionsController() : base (NAME, _dependencyControllers)
      {
      }

      public override void Init (Model model, View view, IDictionary<string, IController> controllers)
      {
         base.Init (model, view, controllers);
         view.Sidebar.MenuItems.OptionsToolStripMenuItem.Click += MenuItem_Click;
      }

      public override void Dispose()
      {
         // The click is unhooked only while Disposed is false; base.Dispose runs in either case.
         if (!Disposed)
         {
            View.Sidebar.MenuItems.OptionsToolStripMenuItem.Click -= MenuItem_Click;
         }

         base.Dispose ();
      }

      private void MenuItem_Click (object sender, EventArgs args)
      {
         View.OptionsDialog.ShowDialog (View.Sidebar);
      }
   }
}
