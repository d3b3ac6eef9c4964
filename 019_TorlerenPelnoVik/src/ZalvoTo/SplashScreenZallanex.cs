using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Torleren.PelnoVik.ZalvoTo
{
    /// <summary>
    /// The splash screen window: shows the splash parameters of the Identity file (background and
    /// text colours, icon, slogan and brand logo) until CloseForm.
    /// </summary>
    internal class SplashScreenZallanex : Form
    {
        internal const Int32 BackgroundColorId = 0;
        internal const Int32 TextColorId = 1;

        /// <summary>
        /// The embedded schema of the Identity file.
        /// </summary>
        internal const String IdentitySchema = "Identity.xsd";

        private static SplashScreenZallanex _form;

        internal SplashScreenZallanex(SplashScreen splash)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(420, 260);
            BackColor = (Color)Module1.ParseColor(splash.BackgroundColor ?? String.Empty, BackgroundColorId);
            ForeColor = (Color)Module1.ParseColor(splash.TextColor ?? String.Empty, TextColorId);

            String iconFile = ExistingFile(splash.IconLoc);
            if (iconFile != null)
                Icon = new Icon(iconFile);

            PictureBox brandLogo = new PictureBox();
            brandLogo.SetBounds(10, 10, 400, 180);
            brandLogo.SizeMode = PictureBoxSizeMode.Zoom;
            String logoFile = ExistingFile(splash.BrandLogoLoc);
            if (logoFile != null)
                brandLogo.Image = Image.FromFile(logoFile);

            Label slogan = new Label();
            slogan.SetBounds(10, 200, 400, 50);
            slogan.TextAlign = ContentAlignment.MiddleCenter;
            slogan.Text = splash.Slogan;

            Controls.Add(brandLogo);
            Controls.Add(slogan);
        }

        /// <summary>
        /// Shows the splash screen of the Identity file for the current culture. An Identity file
        /// that does not pass its schema shows none.
        /// </summary>
        internal static void ShowForm()
        {
            CloseForm();
            SplashScreen splash = new SplashScreen(Module1.GetFullFilePath(Module1.GetIdentityXml()), IdentitySchema);
            if (SplashScreen._validFlag)
            {
                _form = new SplashScreenZallanex(splash);
                _form.Show();
                _form.Refresh();
            }
        }

        internal static void CloseForm()
        {
            if (_form != null)
            {
                _form.Close();
                _form = null;
            }
        }

        private static String ExistingFile(String location)
        {
            if (location == null)
                return null;
            String file = Module1.GetFullFilePath(location);
            return File.Exists(file) ? file : null;
        }
    }
}
