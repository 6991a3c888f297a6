using System.IO;
using Microsoft.Win32;
using Xunit;

namespace DominoAddin.Tests
{
    /// <summary>
    /// One test for each job the add-in offers, run as Outlook runs it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Start_LogsInWritesSettingsAndRunsTheBackgroundRequests()
        {
            Outlook.Run(() =>
            {
                Assert.True(ThisAddIn.m_DominoAddinShouldRun);
                Assert.Same(ThisAddIn.sr, Outlook.Host.Ribbon);
                Assert.Equal(Outlook.ServerAddress, UserAccount.dominoServer);
                Assert.Equal("bo1234", UserAccount.password);
                Assert.Equal(1, Registry.GetValue(OutlookHost.Host.OUTLOOK_KEY + "Preferences", "disableTNEF", 0));
                Assert.Equal("1", Registry.GetValue(UserAccount.configSettingsKey, "CopyAsTableHTMLSetting", ""));
                Assert.Equal("http://" + Outlook.ServerAddress + "/api/freebusy/busytime?name=%NAME%@%SERVER%&format=icalendar",
                    Registry.GetValue(OutlookHost.Host.OUTLOOK_KEY + @"Options\Calendar\Internet Free/Busy\", "Read URL", ""));
                Assert.NotNull(GlobalClass.quotaResponse);
                Assert.Contains("/mail/boek.nsf/", UserAccount.pwURL + UserAccount.trashURL);
                Assert.True(File.Exists(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), @"Microsoft\Outlook\", Outlook.PROFILE + ".nk2")));
                Assert.NotEmpty(Outlook.Host.DescribeRibbon());
            });
        }
    }
}
