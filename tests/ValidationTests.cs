/*
 * Checks that a broken-rule collection writes each description on its own line, and writes nothing
 * when it is empty.
 */
using Xunit;

namespace Talmevik.EFExtension.Tests
{
    public class ValidationTests
    {
        [Fact]
        public void BrokenRuleCollectionGivesOneDescriptionALine()
        {
            var rules = new BrokenRuleCollection { new BrokenRule("Name is empty"), new BrokenRule("Age is negative") };
            // Replacing \r\n with \n lets the expected text match whichever line ending the output
            // uses.
            Assert.Equal("Name is empty\nAge is negative\n", rules.ToString().Replace("\r\n", "\n"));
            Assert.Equal("", new BrokenRuleCollection().ToString());
        }
    }
}
