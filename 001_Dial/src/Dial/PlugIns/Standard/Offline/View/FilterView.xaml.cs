/*
 * Keeps the filter panel's layout in sync: it swaps between two reset buttons as the vertical
 * scrollbar appears or goes away, and updates each DoubleSlider's range width when it resizes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dial.PlugIns.Standard.Offline.Controls;

namespace Dial.PlugIns.Standard.Offline.View
{
   public partial class FilterView
   {
      public FilterView()
      {
         InitializeComponent();
      }

      private void ScrollViewer_LayoutUpdated(object? sender, EventArgs e)
      {
         // The hidden dynamic button keeps its layout space, while the collapsed fixed button
         // takes up none.
         if (ScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
         {
            DynamicResetButton.Visibility = Visibility.Hidden;
            FixedResetButton.Visibility = Visibility.Visible;
         }
         else
         {
            DynamicResetButton.Visibility = Visibility.Visible;
            FixedResetButton.Visibility = Visibility.Collapsed;
         }
      }

      private void FrameworkElement_OnSizeChanged(object? sender, SizeChangedEventArgs e)
      {
         // The cast assumes the handler is attached only to DoubleSlider instances; any other
         // sender throws InvalidCastException.
         var slider = (DoubleSlider)sender!;
         slider.RangeWidth = slider.ActualWidth;

         // LowerValue is written twice, after RangeWidth has been updated, and is meant to end at
         // its starting value.
         slider.LowerValue++;
         slider.LowerValue--;
      }
   }
}
