// Stand-in for the Galvelin.Common WinForms helpers: the button sets of MessageDialog.
namespace Galvelin.Common.UI.WinForms.Enums
{
    public enum MessageDialogButtonsEnum
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel
    }
}
