/*
 * Checks which file commands and options pages a plain host start registers.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio.Environment;
using Xunit;

namespace ValleTia.Tests
{
    public class StartupTests
    {
        [Fact]
        public void HostStartRegistersFileCommandsAndFreeOptionPages()
        {
            TestHost.Start();

            foreach (string id in new[] { "FileOpen", "FileClose", "FileUnpackAndWork" })
                Assert.True(CommandBarButton.FromID(id).HasExecuteHandler, id);
            // The pages are compared as an ordered array, so a page added or left behind by
            // another test, or a change of order, fails this test.
            Assert.Equal(
                new[] { "AppearancePage", "PerformancePage", "BehaviorPage", "VirtualControllerPage", "AccuracyPage" },
                UIEnvironment.ApplicationMenu.OptionsPages.Select(t => t.Name).ToArray());
        }
    }
}
