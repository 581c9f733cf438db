/*
 * Scrolls the article list back to the top whenever its selection changes, by finding the first
 * ScrollViewer inside the list's visual tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dial.PlugIns.Standard.Offline.View
{
   /// <summary>
   /// Interaction logic for ArticleListView.xaml
   /// </summary>
   
   public partial class ArticleListView
   {
      public ArticleListView()
      {
         InitializeComponent();
      }

      private void ArticleList_SelectionChanged(object? sender, SelectionChangedEventArgs e)
      {
         // If no ScrollViewer is found, for example before the template is applied, nothing
         // happens.
         GetScrollViewer(ArticleList)?.ScrollToTop();
      }

      /// <summary>
      /// The search goes depth-first through only the first child at each level. It returns null at
      /// the first leaf, so a ScrollViewer under any later child is never found.
      /// </summary>
      private ScrollViewer? GetScrollViewer(DependencyObject depObj)
      {
         if (depObj is ScrollViewer viewer)
            return viewer;

         if (VisualTreeHelper.GetChildrenCount(depObj) == 0)
            return null;

         var child = VisualTreeHelper.GetChild(depObj, 0);
         return GetScrollViewer(child);
      }
   }
}
