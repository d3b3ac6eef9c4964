/*
 * Checks the Wizard control's paging. Next and Back switch the visible page and update the title
 * and description labels, a Next handler can veto the move, the buttons follow the shown page's
 * settings, and Finish closes the form with OK. The Activated, Back and Next events of both pages
 * append to raised, so tests can assert the exact order in which the wizard raised them.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace Torleren.Common.Gui.Tests
{
    public class WizardTests
    {
        private readonly WizardPage first = new WizardPage { Title = "Source", Description = "Pick the recipe to copy." };
        private readonly WizardPage second = new WizardPage { Title = "Target", Description = "Name the copy." };
        /// <summary>
        /// Each entry reads as the event name and the page title, for example "Next Source".
        /// </summary>
        private readonly List<string> raised = new List<string>();

        public WizardTests()
        {
            foreach (WizardPage page in new[] { first, second })
            {
                page.Activated += (sender, e) => raised.Add("Activated " + ((WizardPage)sender).Title);
                page.Back += (sender, e) => raised.Add("Back " + ((WizardPage)sender).Title);
                page.Next += (sender, e) => raised.Add("Next " + ((WizardPage)sender).Title);
            }
        }

        [Fact]
        public void NextShowsThePageAfterAndRaisesItsActivatedAndBackReturns()
        {
            using (Form form = show())
            {
                Assert.Equal("Source", find<Label>(form, "titleLabel").Text);
                Assert.Equal("&Next >", find<Button>(form, "nextButton").Text);

                find<Button>(form, "nextButton").PerformClick();
                Assert.True(second.Visible);
                Assert.False(first.Visible);
                Assert.Equal("Name the copy.", find<Label>(form, "descriptionLabel").Text);

                find<Button>(form, "backButton").PerformClick();
                Assert.True(first.Visible);
                Assert.False(second.Visible);
            }

            // Each move raises the leaving page's Next or Back before the arriving page's
            // Activated.
            Assert.Equal(new[] { "Activated Source", "Next Source", "Activated Target", "Back Target", "Activated Source" }, raised);
        }

        [Fact]
        public void ANextHandlerThatSetsHandledKeepsThePage()
        {
            // This handler is subscribed after the constructor's handlers, so "Next Source" is
            // still recorded before the veto takes effect, and no "Activated Target" follows.
            first.Next += (sender, e) => e.Handled = true;
            using (Form form = show())
            {
                find<Button>(form, "nextButton").PerformClick();

                Assert.True(first.Visible);
                Assert.Equal("Source", find<Label>(form, "titleLabel").Text);
            }

            Assert.Equal(new[] { "Activated Source", "Next Source" }, raised);
        }

        [Fact]
        public void TheButtonsFollowTheSettingsOfThePageShown()
        {
            using (Form form = show())
            {
                Assert.True(find<Button>(form, "nextButton").Enabled);

                first.NextEnabled = false;

                // Changing the setting on the shown page updates the button at once, without
                // another page change.
                Assert.False(find<Button>(form, "nextButton").Enabled);
            }
        }

        [Fact]
        public void FinishClosesTheFormWithOK()
        {
            second.ShowFinish = true;
            using (Form form = wizardForm())
            {
                // The clicks run from Shown because ShowDialog blocks until the form closes. Next
                // first moves to the second page, whose ShowFinish offers the Finish button.
                form.Shown += (sender, e) =>
                {
                    find<Button>(form, "nextButton").PerformClick();
                    find<Button>(form, "finishButton").PerformClick();
                };

                Assert.Equal(DialogResult.OK, form.ShowDialog());
            }
        }

        private Form wizardForm()
        {
            var wizard = new Wizard { Dock = DockStyle.Fill };
            wizard.Pages.Add(first);
            wizard.Pages.Add(second);
            var form = new Form();
            form.Controls.Add(wizard);
            return form;
        }

        private Form show()
        {
            Form form = wizardForm();
            form.Show();
            // DoEvents lets the form finish showing, which activates the first page before the
            // test looks.
            Application.DoEvents();
            return form;
        }

        private static T find<T>(Control root, string name) where T : Control
        {
            // Searches all descendants and takes the first match; a name with no match throws.
            return (T)root.Controls.Find(name, true)[0];
        }
    }
}
