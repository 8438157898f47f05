using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BraroLin.DraleRa.EvtaNix.Model;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>
    /// The settings window edits Settings.Instance and saves it with Settings.Save(). The next
    /// start reads the file when Settings.Instance is first used; here the singleton is dropped
    /// to load it again.
    /// </summary>
    public class SettingsTests
    {
        private static readonly PropertyInfo[] Properties = typeof(Settings).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanWrite).ToArray();

        private static Settings Reload()
        {
            typeof(Settings).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return Settings.Instance;
        }

        private static object ValueFor(PropertyInfo property)
        {
            var type = property.PropertyType;
            if (type == typeof(string)) return "v-" + property.Name;
            if (type == typeof(bool)) return true;
            if (type == typeof(int)) return 3;
            if (type == typeof(DateTime?)) return new DateTime(2023, 3, 15);
            if (type == typeof(ProductCategory)) return ProductCategory.Milk;
            if (type == typeof(Mode)) return Enum.GetValues(typeof(Mode)).Cast<Mode>().Last();
            return new Settings.MarkingTemplate(ProductCategory.Water, "Этикетка");
        }

        /// <summary>
        /// The marking screen prints with the layout at DxTemplatesDirectory + SelectedTemplate.FileName,
        /// both taken from the selected category; beer is one of the categories added to the five.
        /// </summary>
        [Fact]
        public void BeerTemplate_NamesTheLayoutShippedInItsFolder()
        {
            var settings = Settings.Instance;
            var category = settings.SelectedProductCategory;
            settings.SelectedProductCategory = ProductCategory.Beer;
            try
            {
                var template = new Settings.MarkingTemplate(ProductCategory.Beer, "Этикетка");
                var folder = CommonModel.LocalPaths.Instance.DxTemplatesDirectory.Replace('\\', Path.DirectorySeparatorChar);
                Assert.True(File.Exists(Path.Combine(folder, template.FileName)));
            }
            finally
            {
                settings.SelectedProductCategory = category;
            }
        }

        [Fact]
        public void SavedSettingsAreLoadedAgainAndRebuildTheConnections()
        {
            var settings = Settings.Instance;
            var before = Properties.ToDictionary(p => p, p => p.GetValue(settings));
            var changed = 0;
            Action onChanged = () => changed++;
            Settings.SettingsChanged += onChanged;
            try
            {
                foreach (var property in Properties)
                {
                    property.SetValue(settings, ValueFor(property));
                }
                Assert.True(settings.Save());
                // CommonModel rebuilds its True API and SUZ connections on this event (their
                // crypto providers come from the Windows registry, so not here)
                Assert.Equal(1, changed);

                var loaded = Reload();

                Assert.NotSame(settings, loaded);
                foreach (var property in Properties.Where(p => p.PropertyType != typeof(Settings.MarkingTemplate)))
                {
                    Assert.True(Equals(ValueFor(property), property.GetValue(loaded)), property.Name);
                }
                Assert.Equal((ProductCategory.Water, "Этикетка"), (loaded.SelectedTemplate.ProductCategory, loaded.SelectedTemplate.DisplayName));
            }
            finally
            {
                Settings.SettingsChanged -= onChanged;
                var current = Settings.Instance;
                foreach (var pair in before)
                {
                    pair.Key.SetValue(current, pair.Value);
                }
                current.Save();
            }
        }
    }
}
