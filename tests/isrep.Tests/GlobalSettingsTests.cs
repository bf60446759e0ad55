using System;
using SOLLAVIK.ISR.Common;
using Xunit;

namespace isrep.Tests
{
    public class GlobalSettingsTests
    {
        [Fact]
        public void CommandLineChoosesModeAndText()
        {
            GlobalSettings tray = new GlobalSettings(new String[0]);
            Assert.False(tray.IsPassiveMode);
            Assert.Equal(GlobalSettings.DefaultIssueText, tray.IssueText);

            GlobalSettings passive = new GlobalSettings(new[] { "/passive", "Server stopped[br][SelStart]why?[SelEnd]" });
            Assert.True(passive.IsPassiveMode);
            Assert.Equal("Server stopped[br][SelStart]why?[SelEnd]", passive.IssueText);

            GlobalSettings passiveNoText = new GlobalSettings(new[] { "/passive" });
            Assert.True(passiveNoText.IsPassiveMode);
            Assert.Equal(GlobalSettings.DefaultIssueText, passiveNoText.IssueText);
        }
    }
}
