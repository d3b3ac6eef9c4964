using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xunit;

namespace Torleren.Common.Gui.Tests
{
    public class WizardPageTests
    {
        [Fact]
        public void RaisesBackNextAndActivatedWithTheHandledFlagSharedByItsHandlers()
        {
            var page = new WizardPage();
            var raised = new List<string>();
            page.Activated += (sender, e) => raised.Add("Activated");
            page.Back += (sender, e) => raised.Add("Back");
            page.Next += (sender, e) => { raised.Add("Next"); e.Handled = true; };
            page.Next += (sender, e) => raised.Add("Next sees handled " + e.Handled);

            page.OnActivated(EventArgs.Empty);
            page.OnBack(new HandledEventArgs());
            var next = new HandledEventArgs();
            page.OnNext(next);

            Assert.Equal(new[] { "Activated", "Back", "Next", "Next sees handled True" }, raised);
            Assert.True(next.Handled);
            Assert.Equal("&Next >", page.NextText);
            Assert.Equal("< &Back", page.BackText);
        }
    }
}
