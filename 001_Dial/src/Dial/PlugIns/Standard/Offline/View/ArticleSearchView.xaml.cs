using System.Windows;
using System.Windows.Controls;

namespace Dial.PlugIns.Standard.Offline.View
{
   /// <summary>
   /// Interaction logic for ArticleSearchView.xaml
   /// </summary>
   
   public partial class ArticleSearchView
   {
      /// <summary>
      /// InitializeComponent creates SearchTextBox, so it must run before that box is used.
      /// </summary>
      public ArticleSearchView()
      {
         InitializeComponent();
      }
   }
}
