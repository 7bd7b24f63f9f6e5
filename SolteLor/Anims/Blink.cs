using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SolteLor.Anims
{
  /// <summary>
  /// A brush that blinks between two colours. Assign AnimBrush once (e.g. to a Background);
  /// Start and Stop change the animation of that same brush.
  /// </summary>
  public class Blink
  {
    #region fields

    private Color colorA;
    private Color colorB;
    private int periodMs;
    private Color restColor;

    #endregion fields

    #region properties

    /// <summary>
    /// The animated brush; shows the first colour while stopped.
    /// </summary>
    public SolidColorBrush AnimBrush { get; private set; }

    #endregion properties

    #region methods

    /// <param name="a">first colour, also shown while stopped (also after a Start with other colours)</param>
    /// <param name="b">second colour</param>
    /// <param name="period">time in ms for one full blink (a → b → a)</param>
    public Blink(SolidColorBrush a, SolidColorBrush b, int period)
    {
      colorA = a.Color;
      colorB = b.Color;
      periodMs = period;
      restColor = colorA;
      AnimBrush = new SolidColorBrush(colorA);
    }

    /// <summary>
    /// Starts blinking with the colours and period given in the constructor.
    /// </summary>
    public void Start()
    {
      AnimBrush.Color = colorA;
      ColorAnimation animation = new ColorAnimation(colorA, colorB, new Duration(TimeSpan.FromMilliseconds(periodMs / 2.0)));
      animation.AutoReverse = true;
      animation.RepeatBehavior = RepeatBehavior.Forever;
      AnimBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
    }

    /// <summary>
    /// Starts blinking with new colours and period (replaces a running blink).
    /// </summary>
    public void Start(SolidColorBrush a, SolidColorBrush b, int period)
    {
      colorA = a.Color;
      colorB = b.Color;
      periodMs = period;
      Start();
    }

    /// <summary>
    /// Stops blinking; the brush shows the constructor's first colour again.
    /// </summary>
    public void Stop()
    {
      AnimBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
      AnimBrush.Color = restColor;
    }

    #endregion methods
  }
}
