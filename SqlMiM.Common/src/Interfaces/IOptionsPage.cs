/*
 * Declares an options page that loads a ConfigurationObject, shows Content, and then commits or
 * cancels edits.
 */
using SqlMiM.Common.Framework.Configuration;

namespace SqlMiM.Common.Interfaces
{
  public interface IOptionsPage
  {
    object Content { get; }
    string Name { get; }
    string Title { get; }
    void Cancel();
    void Commit();
    void Load(ConfigurationObject value);
  }
}
