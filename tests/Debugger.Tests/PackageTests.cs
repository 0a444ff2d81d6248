using IBM.Data.Tools.Debugger;
using Xunit;

namespace Debugger.Tests
{
    public class PackageTests
    {
        [Fact]
        public void PackageLoadsItsServices()
        {
            DebuggerPackage package = SitedPackage.Load();
            Assert.NotNull(package.GetService<IDebugEnvironment>());
        }
    }
}
