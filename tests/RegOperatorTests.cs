/*
 * Exercises RegOperator's create, read, write and delete under HKEY_CURRENT_USER in one sequence,
 * each step relying on the key left by the step before.
 */
using Microsoft.Win32;
using Register;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace War3Fix.Tests
{
    public class RegOperatorTests
    {
        [Fact]
        public void CreatesReadsWritesAndDeletesKeys()
        {
            RegistryKey user = Registry.CurrentUser;
            Assert.True(RegOperator.Createkey(user, "Software", "War3FixTest"));
            Assert.True(RegOperator.Createkey(user, @"Software\War3FixTest", "Video", "reswidth", "800", RegistryValueKind.String));
            Assert.Equal("800", RegOperator.Getkey(user, @"Software\War3FixTest\Video", "reswidth"));

            Assert.True(RegOperator.Setkey(user, @"Software\War3FixTest\Video", "resheight", "600"));
            // Setkey stores "600" as the integer 600, and refuses a value that does not parse as a
            // number by returning false.
            Assert.Equal(600, user.OpenSubKey(@"Software\War3FixTest\Video").GetValue("resheight"));
            Assert.False(RegOperator.Setkey(user, @"Software\War3FixTest\Video", "resheight", "tall"));

            Assert.False(RegOperator.DelKey(user, "Software", "absent"));
            // Deleting with different letter case succeeds because registry key names are
            // case-insensitive.
            Assert.True(RegOperator.DelKey(user, "Software", "war3fixtest"));
            Assert.Null(user.OpenSubKey(@"Software\War3FixTest"));
            // Getkey gives an empty string, not null, once the key is gone.
            Assert.Equal("", RegOperator.Getkey(user, @"Software\War3FixTest\Video", "reswidth"));
        }
    }
}
