/*
 * Provides a Disable attached property that gates mouse clicks and key presses on WPF controls
 * behind a pro check. Setting a mode other than Nothing colours the control dark blue and hooks
 * preview mouse-left-down and key-down handlers. Resetting it to Nothing restores black and
 * unhooks them. Each intercepted event asks HandleAction whether to swallow it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LicenseControl
{
  public static class Pro
  {
    /// <summary>
    /// For check boxes and checkable menu items, Check and Uncheck gate only the change in that
    /// direction, while Click gates every press. On other controls, every mode except Nothing gates
    /// every press.
    /// </summary>
    public enum DisableModes
    {
      Nothing = 0,
      Click,
      Check,
      Uncheck
    };

    private static readonly DependencyProperty DisableProperty =
      DependencyProperty.RegisterAttached
      (
        "Disable",
        typeof(DisableModes),
        typeof(Pro),
        new PropertyMetadata(DisableModes.Nothing, DisableChangedCallback)
      );

    /// <summary>
    /// Called with true when a gated action occurs, and returning false blocks the action. While it
    /// is unset, gated actions are blocked with a beep.
    /// </summary>
    public static Func<bool, bool> CheckProFunc { get; set; }


    private static void DisableChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var uiElement = d as Control;
      if (uiElement == null)
      {
        return;
      }
      
      if (GetDisable(uiElement) != DisableModes.Nothing)
      {
        uiElement.Foreground = Brushes.DarkBlue;
        // Removing before adding keeps a single subscription when the mode changes between two
        // values other than Nothing.
        uiElement.PreviewMouseLeftButtonDown -= Control_PreviewMouseLeftButtonDown;
        uiElement.PreviewMouseLeftButtonDown += Control_PreviewMouseLeftButtonDown;
        uiElement.PreviewKeyDown -= Control_PreviewKeyDown;
        uiElement.PreviewKeyDown += Control_PreviewKeyDown;
      }
      else
      {
        uiElement.Foreground = Brushes.Black;
        uiElement.PreviewMouseLeftButtonDown -= Control_PreviewMouseLeftButtonDown;
        uiElement.PreviewKeyDown -= Control_PreviewKeyDown;
      }
    }


    private static void Control_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      e.Handled = HandleAction(sender);
    }


    private static void Control_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      e.Handled = HandleAction(sender);
    }


    private static bool HandleAction(object sender)
    {
      var control = sender as Control;
      if (control != null)
      {
        var disableMode = GetDisable(control);
        if (disableMode == DisableModes.Nothing)
        {
          return false;
        }

        var checkbox = control as CheckBox;
        if (checkbox != null)
        {
          switch (disableMode)
          {
            // Under Check, an already checked box may still be clicked, since that click unchecks
            // it. Uncheck likewise lets an unchecked box be checked.
            case DisableModes.Check:if (checkbox.IsChecked == true) return false; break;
            case DisableModes.Uncheck:if (checkbox.IsChecked == false) return false; break;
          }
        }

        var menuItem = control as MenuItem;
        if ((menuItem != null) && (menuItem.IsCheckable))
        {
          switch (disableMode)
          {
            case DisableModes.Check:if (menuItem.IsChecked) return false; break;
            case DisableModes.Uncheck:if (!menuItem.IsChecked) return false; break;
          }
        }

        if (CheckProFunc == null)
        {
          SolteLor.Misc.BeepPointer();
          return true;
        }

        if (!CheckProFunc(true))
        {
          return true;
        }
      }
      // Non-Control senders and passed pro checks let the event through.
      return false;
    }


    public static void SetDisable(DependencyObject element, DisableModes value)
    {
      element.SetValue(DisableProperty, value);
    }


    public static DisableModes GetDisable(DependencyObject element)
    {
      return (DisableModes)element.GetValue(DisableProperty);
    }
  }
}
