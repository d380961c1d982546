/*
 * Reports whether post office credentials are stored and, when they are not and the caller allows
 * UI, asks the user to enter them. The flow is a Yes/No prompt followed by the credentials dialog.
 * It returns true when credentials already existed or when the dialog closes with OK.
 */
using System.Drawing;
using System.Windows.Forms;

using Galvelin.Common.UI.WinForms.Enums;
using Galvelin.Common.UI.WinForms.Helpers;
using Galvelin.Connect.Messenger;

using VelriTia.BusinessLayer.Entities;
using VelriTia.BusinessLayer.Properties;

namespace VelriTia.BusinessLayer
{
    /// <summary>
    /// Enables login operations.
    /// </summary>
    public class GMLoginManager
    {
        #region Methods

        /// <summary>
        /// Checks whether login details exist.
        /// </summary>
        /// <param name="bShowUI">Indicates to show UI if there is no login details.</param>
        /// <returns>Flag which indicates whether login details exist or not.</returns>
        public static bool LoginDetailsExist(bool bShowUI)
        {
            if (!GlobalSettings.HasPostOfficeCredentials())
            {
                // Without UI the missing credentials simply yield false, so non-interactive
                // callers never see a dialog.
                if (!bShowUI)
                {
                    return false;
                }

                if(MessageDialog.Show(
                    $"You have to provide login and password to connect to {PostOfficeEnvironment.ServerName}." + System.Environment.NewLine +
                    System.Environment.NewLine +
                    "Do you want to enter them now?",
                    "Login credentials",
                    Resources.MessengerIcon,
                    MessageDialogButtonsEnum.YesNo,
                    SystemIcons.Warning) != DialogResult.Yes)
                {
                    return false;
                }

                using (GMViewAllCredentials dlgCredentials = new GMViewAllCredentials())
                {
                    // Only an OK result counts as success; the store is not checked again
                    // afterwards.
                    if (dlgCredentials.ShowDialog() != DialogResult.OK)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion
    }
}
