/*
 * Round-trips plugin options through a ConfigurationService backed by a temporary .sdf file, named
 * with a new GUID for each test and deleted in Dispose. Reload builds a fresh service over that
 * same file and loads it. Each read therefore sees only what an earlier Save wrote, never values
 * held in memory.
 */
using System;
using System.IO;
using SqlMiM.Common.Framework.Configuration;
using Xunit;

namespace SqlMiM.Tests
{
    public class ConfigurationServiceTests : IDisposable
    {
        readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");

        public void Dispose()
        {
            File.Delete(file);
        }

        ConfigurationService Reload()
        {
            ConfigurationService service = new ConfigurationService(file);
            service.Load();
            return service;
        }

        [Fact]
        public void Options_of_two_plugins_come_back_in_their_types_and_changes_are_updated()
        {
            ConfigurationService service = Reload();
            // A byte, a bool, an int and a string are stored so that each comes back in its own
            // type; the casts in the asserts would throw otherwise.
            service["IndexOptionsPage"].SetProperty("AvgPercentFragmentation", (byte)30);
            service["IndexOptionsPage"].SetProperty("GetSystemTables", true);
            service["IndexOptionsPage"].SetProperty("MaxIndexCount", 200);
            service["ThemeOptionsPage"].SetProperty("ActiveTheme", "Light Theme");
            service.Save();

            ConfigurationService reloaded = Reload();
            // The default (15) differs from the stored value (30), so a pass shows the value came
            // from the file.
            Assert.Equal((byte)30, (byte)reloaded["IndexOptionsPage"].GetProperty("AvgPercentFragmentation", (byte)15));
            Assert.True((bool)reloaded["IndexOptionsPage"].GetProperty("GetSystemTables", false));
            Assert.Equal(200, (int)reloaded["IndexOptionsPage"].GetProperty("MaxIndexCount", 1000));
            Assert.Equal("Light Theme", (string)reloaded["ThemeOptionsPage"].GetProperty("ActiveTheme", "Dark Theme"));

            // MaxIndexCount is already stored, so this Save has to overwrite it: the third load
            // reads 50, not 200.
            reloaded["IndexOptionsPage"].SetProperty("MaxIndexCount", 50);
            reloaded.Save();
            Assert.Equal(50, (int)Reload()["IndexOptionsPage"].GetProperty("MaxIndexCount", 1000));
        }

        [Fact]
        public void A_name_never_stored_gives_the_callers_default()
        {
            ConfigurationService service = Reload();
            // Nothing was ever saved to the new file, so the default passed in is what comes back.
            Assert.Equal("Dark Theme", service["ThemeOptionsPage"].GetProperty("ActiveTheme", "Dark Theme"));
        }
    }
}
