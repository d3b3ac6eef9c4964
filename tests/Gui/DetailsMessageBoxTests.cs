/*
 * Checks the message box that can show an exception's details. Each test queues a ModalDialog
 * answer before calling the blocking Show. The answer's timer then clicks a button on the dialog's
 * own message loop, and Show returns that button's result. The optional callback reads the
 * dialog's state just before the click.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Torleren.Common.Gui.Tests
{
    public class DetailsMessageBoxTests
    {
        [Fact]
        public void ShowsAMessageWithTheExceptionsDetailsOnRequest()
        {
            var failure = new InvalidOperationException("Recipe could not be saved.", new IOException("Disk full"));
            string caption = null, message = null, details = null;
            bool detailsButton = false;
            int heightBefore = 0, heightAfter = 0;

            // The callback runs before OK is clicked, so it can read the box as it was first shown
            // and then open the details to measure how much the box grows.
            ModalDialog.Answer("OK", form =>
            {
                var box = (DetailsMessageBox)form;
                caption = box.Text;
                message = box.Message;
                details = box.Details;
                detailsButton = box.DetailsButtonVisible;
                heightBefore = box.Height;
                box.DoClick("detailsButton");
                heightAfter = box.Height;
            });
            DialogResult result = DetailsMessageBox.Show("Saving failed.", failure);

            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("Error", caption);
            Assert.Equal("Saving failed.", message);
            Assert.Contains("Recipe could not be saved.", details);
            Assert.Contains("Disk full", details);
            // The details must use CRLF line breaks without doubling the carriage returns.
            Assert.Contains("\r\n", details);
            Assert.DoesNotContain("\r\r", details);
            Assert.True(detailsButton);
            Assert.Equal(heightBefore + 140, heightAfter);
        }

        [Fact]
        public void AMessageWithoutDetailsOffersOnlyItsButtonsAndReturnsTheOneClicked()
        {
            bool detailsButton = true;
            ModalDialog dialog = ModalDialog.Answer("No", form => detailsButton = ((DetailsMessageBox)form).DetailsButtonVisible);

            // With no exception passed, the details button stays hidden.
            DialogResult result = DetailsMessageBox.Show("Overwrite the recipe?", "Recipes", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            Assert.Equal(DialogResult.No, result);
            Assert.Equal("Recipes", dialog.Caption);
            Assert.False(detailsButton);
        }
    }
}
