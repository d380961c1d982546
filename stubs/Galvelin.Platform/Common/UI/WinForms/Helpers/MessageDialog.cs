// Stand-in for the Galvelin.Common WinForms helpers: MessageDialog, message boxes over System.Windows.Forms.MessageBox.
using System;
using System.Drawing;
using System.Windows.Forms;
using Galvelin.Common.Services;
using Galvelin.Common.UI.WinForms.Enums;

namespace Galvelin.Common.UI.WinForms.Helpers
{
    public static class MessageDialog
    {
        /// <summary>
        /// Shows a modal message box and returns the button pressed. The box shows the symbol
        /// matching <paramref name="messageIcon"/> (one of the SystemIcons: warning, error,
        /// question, information; any other gives none). MessageBox has no window icon, so
        /// <paramref name="formIcon"/> is not shown.
        /// </summary>
        public static DialogResult Show(string text, string caption, Icon formIcon, MessageDialogButtonsEnum buttons, Icon messageIcon)
        {
            return MessageBox.Show(text, caption, ToMessageBoxButtons(buttons), ToMessageBoxIcon(messageIcon));
        }

        /// <summary>Shows an error with an OK button.</summary>
        public static void ShowErrorMessage(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>Logs the text as an error, then shows it with an OK button.</summary>
        public static void ShowUnexpectedErrorMessage(string text, string caption)
        {
            LoggingService.Log.Error(caption + ": " + text);
            MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static MessageBoxButtons ToMessageBoxButtons(MessageDialogButtonsEnum buttons)
        {
            switch (buttons)
            {
                case MessageDialogButtonsEnum.OK:
                    return MessageBoxButtons.OK;
                case MessageDialogButtonsEnum.OKCancel:
                    return MessageBoxButtons.OKCancel;
                case MessageDialogButtonsEnum.YesNo:
                    return MessageBoxButtons.YesNo;
                case MessageDialogButtonsEnum.YesNoCancel:
                    return MessageBoxButtons.YesNoCancel;
                default:
                    throw new ArgumentOutOfRangeException(nameof(buttons), buttons, "Unknown button set.");
            }
        }

        private static MessageBoxIcon ToMessageBoxIcon(Icon icon)
        {
            if (icon == null)
            {
                return MessageBoxIcon.None;
            }

            if (IsSame(icon, SystemIcons.Warning) || IsSame(icon, SystemIcons.Exclamation))
            {
                return MessageBoxIcon.Warning;
            }

            if (IsSame(icon, SystemIcons.Error) || IsSame(icon, SystemIcons.Hand))
            {
                return MessageBoxIcon.Error;
            }

            if (IsSame(icon, SystemIcons.Question))
            {
                return MessageBoxIcon.Question;
            }

            if (IsSame(icon, SystemIcons.Information) || IsSame(icon, SystemIcons.Asterisk))
            {
                return MessageBoxIcon.Information;
            }

            return MessageBoxIcon.None;
        }

        private static bool IsSame(Icon icon, Icon systemIcon)
        {
            // SystemIcons hands out one shared instance per symbol.
            return ReferenceEquals(icon, systemIcon);
        }
    }
}
