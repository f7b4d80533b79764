using AlvoLio.Database;
using AlvoLio.Storage;
using Xunit;

namespace AlvoLio.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Home()
        {
            Assert.EndsWith("bin/home/AlvoLio", DirectoryHelper.GetWorkspace());
            DatabaseHelper.GetInstance().Initialize();
        }
    }
}
