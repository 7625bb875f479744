/*
 * Round-trips a VisualExpert through an XML file and checks the name, width, parameters, category
 * names and colours that come back, then checks that the resets restore the defaults and that
 * loading a file that was never written throws.
 */
using System.Drawing;
using System.IO;
using OblaTo.Project;
using Xunit;

namespace Tests
{
    public class VisualExpertTests
    {
        [Fact]
        public void SavesLoadsAndResets()
        {
            VisualExpert expert = new VisualExpert();
            expert.Name = "Spots";
            expert.Width = 7;
            expert.FeatureParameters.Add(1000);
            expert.CategoryNames.Add("Green");
            expert.CategoryColors.Add(Color.Green);
            string file = Path.Combine(Path.GetTempPath(), "expert-test", "spots.xml");
            expert.Save(file);

            VisualExpert loaded = new VisualExpert();
            loaded.Load(file);
            Assert.Equal("Spots", loaded.Name);
            Assert.Equal(7, loaded.Width);
            // A new expert already holds parameters 1, 1 and names Null and Category #1, so the
            // added entries land after them, at index 2.
            Assert.Equal(new[] { 1, 1, 1000 }, loaded.FeatureParameters.ToArray());
            Assert.Equal(new[] { "Null", "Category #1", "Green" }, loaded.CategoryNames.ToArray());
            Assert.Equal(Color.Green.ToArgb(), loaded.CategoryColors[2].ToArgb());

            loaded.ResetCategories();
            loaded.ResetRegionOfInterest();
            Assert.Equal(2, loaded.CategoryNames.Count);
            Assert.Equal(16, loaded.Width);
            // Assert.Throws passes only for exactly System.Exception, not a subclass of it.
            Assert.Throws<System.Exception>(() => loaded.Load(Path.ChangeExtension(file, "txt")));
        }
    }
}
