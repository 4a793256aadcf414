/*
 * Declares the contract for plugins and their groups: a plugin supplies a view, name, key, icon
 * and ordering index, plus Activate, Refresh and Deactivate hooks.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SqlMiM.Common
{
  public interface IPlugin
  {
    UserControl Display { get; }
    string Name { get; }
    string Description { get; }
    Key Key { get;  }
    ImageSource Icon { get; }
    void Activate();
    void Refresh();
    void Deactivate();
    int Index { get; }
    IPluginGroup Group { get; }
  }

  public interface IPluginGroup
  {
    string Name { get; }
    string Description { get; }
    ImageSource Icon { get; }
    void Start();
    void End();
    /// <summary>
    /// Settable, so a group's whole plugin list can be replaced at once.
    /// </summary>
    List<IPlugin> Plugins { get; set; }
    int Index { get; set; }
  }
}
