/*
 * These tests check that GetEnumDescription gives a value's Description or else its name, and that
 * SavedSettings round-trips values through a JSON file at a fresh temporary path.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.IO;
using Selvilio.Utility;
using Xunit;

namespace Selvilio.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// AlreadyLoaded has a Description and Idle has none, covering both outcomes of
        /// GetEnumDescription.
        /// </summary>
        private enum Sample
        {
            [Description("Already loaded")]
            AlreadyLoaded,
            Idle
        }

        [Fact]
        public void GetEnumDescription_GivesDescriptionElseName()
        {
            Assert.Equal("Already loaded", Sample.AlreadyLoaded.GetEnumDescription());
            Assert.Equal("Idle", Sample.Idle.GetEnumDescription());
        }

        [Fact]
        public void SavedSettings_LoadsBackWhatWasSavedAndNothingBeforeTheFirstSave()
        {
            var fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            try
            {
                // Before any save the file does not exist, so Load is expected to give an empty
                // dictionary rather than throw.
                Assert.Empty(SavedSettings.Load(fileName));

                // The backslashes in this path must survive JSON escaping and come back unchanged.
                SavedSettings.Save(fileName, ImmutableDictionary<string, string>.Empty
                                                                 .Add("ComPort", "COM3")
                                                                 .Add("LastUsedPackage", @"C:\fw\a.fwpkg"));

                string value;
                var settings = SavedSettings.Load(fileName);
                Assert.True(settings.TryGetValue("LastUsedPackage", out value));
                Assert.Equal(@"C:\fw\a.fwpkg", value);
                Assert.Equal("COM3", settings["ComPort"]);
            }
            finally
            {
                // File.Delete ignores a missing file, so the cleanup does not fail even when an
                // earlier step failed before the save.
                File.Delete(fileName);
            }
        }
    }
}
