/*
 * Writes a one-entry .resources file to a temporary folder and reads it back with a file-based
 * ResourceManager. Message must return the raw text when given no arguments, through its string
 * conversion, and the string.Format result when arguments are passed.
 */
using System.IO;
using System.Resources;
using Xunit;

namespace EbnfVisualizer.Tests
{
    public class MessageTests
    {
        [Fact]
        public void Message_GivesTheResourceText_FormattedWhenItHasArguments()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            using (ResourceWriter writer = new ResourceWriter(Path.Combine(folder, "Texts.resources")))
                writer.AddResource("Loaded", "Grammar {0} has {1} rules");
            ResourceManager rm = ResourceManager.CreateFileBasedResourceManager("Texts", folder, null);

            Assert.Equal("Grammar {0} has {1} rules", (string)new Message("Loaded", typeof(MessageTests), rm, null));
            Assert.Equal("Grammar a.ebnf has 3 rules", new Message("Loaded", typeof(MessageTests), rm, new object[] { "a.ebnf", 3 }).ToString());
            // Releases the resource set opened from the folder.
            rm.ReleaseAllResources();
        }
    }
}
