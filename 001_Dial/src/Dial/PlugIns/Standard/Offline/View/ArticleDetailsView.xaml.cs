using System.Windows;
using System.Windows.Controls;

namespace Dial.PlugIns.Standard.Offline.View
{
   /// <summary>
   /// Interaction logic for ArticleDetailsView.xaml
   /// </summary>
   public partial class ArticleDetailsView
   {
      /// <summary>
      /// InitializeComponent loads the XAML and must run before any element is used.
      /// </summary>
      public ArticleDetailsView()
      {
         InitializeComponent();
      }
   }
}
