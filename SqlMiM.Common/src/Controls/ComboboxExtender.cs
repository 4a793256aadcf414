/*
 * Defines three attached boolean properties, each defaulting to false, that any DependencyObject
 * can carry to report the state of a server search: loading, loaded, or nothing found. Each has
 * the static Get/Set pair that XAML and styles use to set and read it.
 */
using System.Windows;

namespace SqlMiM.Common.Controls
{
  public class ComboboxExtender : FrameworkElement
  {
    /// <summary>
    /// Registered as attached, so the value is stored on whatever object is passed to the
    /// accessors, not on a ComboboxExtender instance.
    /// </summary>
    public static readonly DependencyProperty IsLoadingServersProperty =
      DependencyProperty.RegisterAttached("IsLoadingServers", typeof(bool), typeof(ComboboxExtender), new UIPropertyMetadata(false));

    public static readonly DependencyProperty IsLoadedServersProperty =
      DependencyProperty.RegisterAttached("IsLoadedServers", typeof(bool), typeof(ComboboxExtender), new UIPropertyMetadata(false));

    public static readonly DependencyProperty NoServersFoundProperty =
      DependencyProperty.RegisterAttached("NoServersFound", typeof(bool), typeof(ComboboxExtender), new UIPropertyMetadata(false));

    public static bool GetIsLoadingServers(DependencyObject obj)
    {
      return (bool)obj.GetValue(IsLoadingServersProperty);
    }

    public static void SetIsLoadingServers(DependencyObject obj, bool value)
    {
      obj.SetValue(IsLoadingServersProperty, value);
    }

    public static bool GetIsLoadedServers(DependencyObject obj)
    {
      return (bool)obj.GetValue(IsLoadedServersProperty);
    }

    public static void SetIsLoadedServers(DependencyObject obj, bool value)
    {
      obj.SetValue(IsLoadedServersProperty, value);
    }

    public static bool GetNoServersFound(DependencyObject obj)
    {
      return (bool)obj.GetValue(NoServersFoundProperty);
    }

    public static void SetNoServersFound(DependencyObject obj, bool value)
    {
      obj.SetValue(NoServersFoundProperty, value);
    }
  }
}
