/*
 * Builds the About box in code: four controls at fixed positions in a 268 by 95 client area, then
 * the form settings that make it a small fixed-size dialog. The caller's icon appears both in the
 * picture box and on the title bar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Aldato
{
    // Shows the product's name, its version and its icon, and closes with OK.
    public class AboutDlg : Form
    {
        private PictureBox productIcon;
        private Label productName;
        private Label productVersion;
        private Button okBtn;

        public AboutDlg(string sProduct, string sVersion, Icon icon)
        {
            productIcon = new PictureBox();
            productName = new Label();
            productVersion = new Label();
            okBtn = new Button();
            SuspendLayout();

            productIcon.Location = new Point(12, 12);
            productIcon.Size = new Size(32, 32);
            // CenterImage centers the bitmap in the 32 by 32 box without scaling it.
            productIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            // icon must not be null, because ToBitmap is called on it here.
            productIcon.Image = icon.ToBitmap();

            productName.Location = new Point(56, 12);
            productName.Size = new Size(200, 17);
            productName.Text = sProduct;

            productVersion.Location = new Point(56, 32);
            productVersion.Size = new Size(200, 17);
            productVersion.Text = sVersion;

            okBtn.Location = new Point(181, 60);
            okBtn.Size = new Size(75, 23);
            okBtn.Text = "OK";
            // A click closes a dialog shown with ShowDialog and returns OK; AcceptButton also lets
            // Enter press it.
            okBtn.DialogResult = DialogResult.OK;

            ClientSize = new Size(268, 95);
            Controls.Add(productIcon);
            Controls.Add(productName);
            Controls.Add(productVersion);
            Controls.Add(okBtn);
            AcceptButton = okBtn;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // CenterParent takes effect when the dialog is shown with an owner.
            StartPosition = FormStartPosition.CenterParent;
            Icon = icon;
            Text = "About " + sProduct;
            // false resumes layout without forcing an immediate layout pass.
            ResumeLayout(false);
        }
    }
}
