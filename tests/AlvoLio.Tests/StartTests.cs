using AlvoLio.Database;
using AlvoLio.Helper;
using AlvoLio.Manager;
using AlvoLio.Properties;
using AlvoLio.Storage;
using Xunit;

namespace AlvoLio.Tests
{
    public class StartTests
    {
        [Fact]
        public void EnglishResourcesNameTheDefaultFolder()
        {
            DatabaseHelper.GetInstance().Initialize();
            FolderManager.GetInstance().Reset();
            Assert.Equal("Notes", FolderManager.GetInstance().Get(long.MaxValue).Name);
        }

        [Fact]
        public void LocalSettingsLoadBackWhatTheySaved()
        {
            Settings.Default.PasswordPrompt = "saved";
            LocalSettings.SaveToApplicationData();
            Settings.Default.PasswordPrompt = "changed";
            Settings.Default.Save();
            // Reload empties the loaded values, as at a start, so the load takes the saved ones.
            Settings.Default.Reload();
            LocalSettings.LoadFromApplicationData();
            Assert.Equal("saved", Settings.Default.PasswordPrompt);
        }

        [Fact]
        public void DeviceIdIsDrawnFromTheSystemId()
        {
            Settings.Default.DeviceId = string.Empty;
            string id = DeviceHelper.GetId();
            // Cleared again, the id is made anew from the same system id, not drawn at random.
            Settings.Default.DeviceId = string.Empty;
            Assert.Equal(id, DeviceHelper.GetId());
        }
    }
}
