/*
 * Declares a configuration store that is loaded and saved as a whole, with named entries accessed
 * through an indexer.
 */
using SqlMiM.Common.Framework.Configuration;

namespace SqlMiM.Common.Interfaces
{
  public interface IConfigurationService
  {
    void Load();
    void Save();
    string ConfigurationConnectionString { get; }
    ConfigurationObject this[string name] { get; set; }
  }
}
