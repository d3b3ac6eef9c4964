/*
 * Routes user messages either to a modal message box or, when Program.Configuration.Silent is set,
 * to the log, so unattended runs never block on a dialog. Each Show method picks the caption and
 * icon for its severity; in silent mode the message is instead split into lines and logged under a
 * category name.
 */
using System;
using System.Windows.Forms;
using Torleren.PelnoVik.Migration.Properties;

namespace Torleren.PelnoVik.Migration
{
    //
    // Wrapper around message box, to prevent pop-ups
    //
    class UserMessageBox
    {
        //
        // Warning
        //
        public static DialogResult ShowWarning(string message)
        {
            // Silent mode answers OK, so callers go on as if the user accepted the warning; Cancel
            // can only come from the dialog.
            if(Program.Configuration.Silent)
            {
                // Example: "a\r\nb" becomes two log entries, "a" and "b", both under Warning; an
                // empty message still logs one empty line.
                SplitLog("Warning", message);
                return DialogResult.OK;
            }
            // Only the warning offers OK and Cancel, so its result is returned for the caller to
            // act on.
            return MessageBox.Show(message, Resources.MessageBoxCaptionWarning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
        }

        //
        // Error
        //
        public static void ShowError(string message)
        {
            if (Program.Configuration.Silent)
            {
                SplitLog("Error", message);
                return;
            }
            MessageBox.Show(message, Resources.MessageBoxCaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        //
        // Fatal error
        //
        public static void ShowFatalError(string message)
        {
            if (Program.Configuration.Silent)
            {
                SplitLog("FatalError", message);
                return;
            }
            MessageBox.Show(message, Resources.MessageBoxCaptionFatal, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        //
        // Info
        //
        public static void ShowInfo(string message)
        {
            if (Program.Configuration.Silent)
            {
                SplitLog("Info", message);
                return;
            }
            MessageBox.Show(message, Resources.MessageBoxCaptionInfo, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        //
        // Report silent messages via the log
        //
        private static void SplitLog(string category, string text)
        {
            // Split into lines
            String[] lines = text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            // Log each
            foreach (var line in lines)
                Logger.Log("", category, line);
        }
    }
}
