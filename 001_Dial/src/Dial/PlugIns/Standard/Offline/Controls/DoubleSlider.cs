/*
 * Provides a WPF control with two sliders that select a lower and an upper value between Minimum
 * and Maximum. It also computes margins and widths that its template can bind to when drawing a
 * fixed range band and the selected band. On Loaded it applies the template, hooks the
 * ValueChanged events of the parts named LowerSlider and UpperSlider, and computes the initial
 * layout. Each later slider move clamps the values, keeps lower at or below upper and recomputes
 * the selected band. Layout values come from ActualWidth, so they reflect the size at load or at
 * the last slider change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dial.PlugIns.Standard.Offline.Abstractions;
using Dial.PlugIns.Standard.Offline.Services;


namespace Dial.PlugIns.Standard.Offline.Controls
{
  public class DoubleSlider : Control
  {
    /// <summary>
    /// Used only to decide whether a value counts as zero, which the validation methods treat as
    /// unset.
    /// </summary>
    private ICompareService _compareService;

    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(DoubleSlider));
    public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register("LowerValue", typeof(double), typeof(DoubleSlider));
    public static readonly DependencyProperty UpperValueProperty = DependencyProperty.Register("UpperValue", typeof(double), typeof(DoubleSlider));
    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(DoubleSlider));
    public static readonly DependencyProperty RangeMinProperty = DependencyProperty.Register("RangeMin", typeof(double), typeof(DoubleSlider));
    public static readonly DependencyProperty RangeMaxProperty = DependencyProperty.Register("RangeMax", typeof(double), typeof(DoubleSlider));
    public static readonly DependencyProperty RangeMarginProperty = DependencyProperty.Register("RangeMarginValue", typeof(Thickness), typeof(DoubleSlider));
    public static readonly DependencyProperty RangeWidthProperty =
      DependencyProperty.Register(
        name: nameof(RangeWidth),
        propertyType: typeof(double),
        ownerType: typeof(DoubleSlider),
        typeMetadata: new UIPropertyMetadata(0.0));
    public static readonly DependencyProperty SelectedRangeMarginProperty = DependencyProperty.Register("SelectedRangeMarginValue", typeof(Thickness), typeof(DoubleSlider));
    public static readonly DependencyProperty SelectedRangeWidthProperty =
      DependencyProperty.Register(
        name: nameof(SelectedRangeWidth),
        propertyType: typeof(double),
        ownerType: typeof(DoubleSlider),
        typeMetadata: new UIPropertyMetadata(0.0));


    /// <summary>
    /// Points the default style key at this type so the control picks up its own default template.
    /// </summary>
    static DoubleSlider()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleSlider), new FrameworkPropertyMetadata(typeof(DoubleSlider)));
    }

    public DoubleSlider()
    {
        _compareService = new CompareService();
        Loaded += Slider_Loaded;
    }

    /// <summary>
    /// ApplyTemplate runs first so FindName can locate the named parts. A missing part, or one that
    /// is not a Slider, simply gets no handler.
    /// </summary>
    private void Slider_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      this.ApplyTemplate();

      var template = this.Template;
      var lowerSlider = template.FindName("LowerSlider", this) as Slider;
      var upperSlider = template.FindName("UpperSlider", this) as Slider;

      if (lowerSlider != null)
      {
        lowerSlider.ValueChanged += LowerSlider_ValueChanged;
      }
      if (upperSlider != null)
      {
        upperSlider.ValueChanged += UpperSlider_ValueChanged;
      }

      SetSelectedRangeMargin();
      SetRangeValues();
      SetRangeMargin();
    }

    /// <summary>
    /// The IsLoaded check ignores changes raised before loading finishes. Moving the lower thumb
    /// past the upper one drags the upper value up to match.
    /// </summary>
    private void LowerSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
    {
      if (IsLoaded)
      {
        ValueValidation();
        UpperValue = Math.Max(UpperValue, LowerValue);
        SetRangeMargin();
      }
    }

    /// <summary>
    /// Mirror of the lower handler: moving the upper thumb below the lower one pulls the lower
    /// value down.
    /// </summary>
    private void UpperSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
    {
      if (IsLoaded)
      {
        ValueValidation();
        LowerValue = Math.Min(UpperValue, LowerValue);
        SetRangeMargin();
      }
    }

    /// <summary>
    /// Maps values to pixels across ActualWidth minus 20, shifted by 10. Example: width 220, range
    /// 0..100 and values 25 and 75 give a factor of 2 and margins of 40 on the left and 40 on the
    /// right. SelectedRangeWidth is then 140 - 40 = 100. The division assumes Maximum differs from
    /// Minimum.
    /// </summary>
    private void SetRangeMargin()
    {
      SelectedRangeWidth = SelectedRangeMax - SelectedRangeMin;
      double zoomFactor = (ActualWidth - 20) / (Maximum - Minimum);
      double right = ActualWidth - 20 - zoomFactor * (UpperValue - Minimum) - 10;
      double left = zoomFactor * (LowerValue - Minimum) - 10;

      SelectedRangeMarginValue = new Thickness(left, 0, right, 0);
    }

    /// <summary>
    /// A RangeMin or RangeMax that the compare service reports as zero is treated as unset and
    /// replaced by Minimum or Maximum, so an explicit zero is replaced too. Both values are then
    /// clamped into Minimum..Maximum.
    /// </summary>
    private void ValidateRangeValues()
    {
      RangeMax = _compareService.IsNotZero(RangeMax) ? RangeMax : Maximum;
      RangeMin = _compareService.IsNotZero(RangeMin) ? RangeMin : Minimum;
      RangeMin = RangeMin < Minimum ? Minimum : RangeMin;
      RangeMin = RangeMin > Maximum ? Maximum : RangeMin;
      RangeMax = RangeMax < Minimum ? Minimum : RangeMax;
      RangeMax = RangeMax > Maximum ? Maximum : RangeMax;
    }

    /// <summary>
    /// Same rule for the selected values: zero means unset, so upper defaults to Maximum and lower
    /// to Minimum, and then both are clamped into Minimum..Maximum.
    /// </summary>
    private void ValueValidation()
    {
      UpperValue = _compareService.IsNotZero(UpperValue) ? UpperValue : Maximum;
      LowerValue = _compareService.IsNotZero(LowerValue) ? LowerValue : Minimum;
      LowerValue = LowerValue < Minimum ? Minimum : LowerValue;
      LowerValue = LowerValue > Maximum ? Maximum : LowerValue;
      UpperValue = UpperValue < Minimum ? Minimum : UpperValue;
      UpperValue = UpperValue > Maximum ? Maximum : UpperValue;
    }

    /// <summary>
    /// Computes the same selected-band margins as SetRangeMargin but leaves SelectedRangeWidth
    /// untouched. On load it runs before the values have been validated.
    /// </summary>
    private void SetSelectedRangeMargin()
    {
      double zoomFactor = (ActualWidth - 20) / (Maximum - Minimum);
      double right = ActualWidth - 20 - zoomFactor * (UpperValue - Minimum) - 10;
      double left = zoomFactor * (LowerValue - Minimum) - 10;

      SelectedRangeMarginValue = new Thickness(left, 0, right, 0);
    }

    /// <summary>
    /// Unlike the selected band, the fixed band uses the full ActualWidth with no offset. Example:
    /// width 220, range 0..100, RangeMin 10 and RangeMax 90 give a factor of 2.2, a RangeWidth of
    /// 176 and margins of 22 on each side.
    /// </summary>
    private void SetRangeValues()
    {
      ValidateRangeValues();
      double zoomFactor = ActualWidth / (Maximum - Minimum);
      RangeWidth = (RangeMax - RangeMin) * zoomFactor;
      double right = ActualWidth - zoomFactor * (RangeMax - Minimum);
      double left = zoomFactor * (RangeMin - Minimum);
      RangeMarginValue = new Thickness(left, 0, right, 0);
    }

    public double Minimum
    {
      get { return (double)(GetValue(MinimumProperty)); }
      set { SetValue(MinimumProperty, value); }
    }

    public double LowerValue
    {
      get { return (double)(GetValue(LowerValueProperty)); }
      set { SetValue(LowerValueProperty, value); }
    }

    public double UpperValue
    {
      get { return (double)(GetValue(UpperValueProperty)); }
      set { SetValue(UpperValueProperty, value); }
    }

    public double Maximum
    {
      get { return (double)(GetValue(MaximumProperty)); }
      set { SetValue(MaximumProperty, value); }
    }

    public double RangeMin
    {
      get { return (double)(GetValue(RangeMinProperty)); }
      set { SetValue(RangeMinProperty, value); }
    }

    public double RangeMax
    {
      get { return (double)(GetValue(RangeMaxProperty)); }
      set { SetValue(RangeMaxProperty, value); }
    }

    public Thickness RangeMarginValue
    {
      get { return (Thickness)(GetValue(RangeMarginProperty)); }
      set { SetValue(RangeMarginProperty, value); }
    }

    public double RangeWidth
    {
      get { return (double)(GetValue(RangeWidthProperty)); }
      set { SetValue(RangeWidthProperty, value); }
    }

    /// <summary>
    /// Computed on every read rather than stored, so it is a plain property that raises no change
    /// notification. SetRangeMargin combines it with SelectedRangeMax to derive SelectedRangeWidth.
    /// </summary>
    public double SelectedRangeMin
    {
      get
      {
        double zoomFactor = (ActualWidth - 20) / (Maximum - Minimum);
        return zoomFactor * (LowerValue - Minimum) - 10;
      }
    }

    public double SelectedRangeMax
    {
      get
      {
        double zoomFactor = (ActualWidth - 20) / (Maximum - Minimum);
        return zoomFactor * (UpperValue - Minimum) - 10;
      }
    }

    public Thickness SelectedRangeMarginValue
    {
      get { return (Thickness)(GetValue(SelectedRangeMarginProperty)); }
      set { SetValue(SelectedRangeMarginProperty, value); }
    }

    public double SelectedRangeWidth
    {
      get { return (double)(GetValue(SelectedRangeWidthProperty)); }
      set { SetValue(SelectedRangeWidthProperty, value); }
    }

  }
}
