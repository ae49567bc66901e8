/*
 * Modal dialog that collects an email address, prefilled with the current account email, and
 * enables OK only while the text matches a basic address pattern. AskForEMail returns the accepted
 * address, or an empty string when the dialog is cancelled or closed.
 */
using System.Text.RegularExpressions;
using System.Windows;
using LantaNix.App;
using LantaNix.Utilities;

namespace LantaNix.App;

/// <summary>
/// Interaction logic for EMailDialog.xaml
/// </summary>
public partial class EMailDialog : Window
{
    public string EMail { get; private set; } = string.Empty;

    /// <summary>
    /// Accepts letters, digits, underscore, hyphen and dot before the @, then dotted domain labels
    /// or a bracketed numeric address, ending in two or more letters or one to three digits.
    /// </summary>
    private Regex _regex = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$");

    public EMailDialog(Window ownerWindow)
    {
        Owner = ownerWindow;
        InitializeComponent();
        this.SetUpBelvodorStyle();
        email_txb.Text = AppAccount.EMailAddress;
    }

    public static string AskForEMail(Window ownerWindow)
    {
        var eMailDialog = new EMailDialog(ownerWindow);
        eMailDialog.ShowDialog();
        return eMailDialog.EMail;
    }

    private void ok_btn_Click(object sender, RoutedEventArgs e)
    {
        EMail = email_txb.Text;
        Close();
    }

    private void cancel_btn_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void email_txb_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        if (_regex.IsMatch(email_txb.Text))
            ok_btn.IsEnabled = true;
        else
            ok_btn.IsEnabled = false;
    }
}
