/*
 * Hosts the designer-built modules panel, loading indicator and back button.
 */
using System.Windows.Forms;

namespace Teldera.UI.Controllers
{
   public partial class ModulesPageView : UserControl
   {
      public ModulesPageView()
      {
         InitializeComponent();
      }
   }
}
