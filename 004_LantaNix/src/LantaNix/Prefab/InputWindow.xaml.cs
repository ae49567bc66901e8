/*
 * Modal prompt that shows a question with a prefilled answer, and Answer returns the text box
 * contents. Setting DialogResult to true in the OK handler closes a window opened with ShowDialog.
 */
using System.Windows;

namespace LantaNix.Prefab
{
    /// <summary>
    /// Interaction logic for InputWindow.xaml
    /// </summary>
    public partial class InputWindow : Window
    {
        public string Answer => txtAnswer.Text;

        public InputWindow(string question, string defaultAnswer = "")
        {
            InitializeComponent();
            lblQuestion.Content = question;
            txtAnswer.Text = defaultAnswer;
        }

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            // Selecting all text first means typing replaces the default answer.
            txtAnswer.SelectAll();
            txtAnswer.Focus();
        }
    }
}
