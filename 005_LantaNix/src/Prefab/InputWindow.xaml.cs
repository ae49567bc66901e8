/*
 * Modal prompt that shows a question with an editable, pre-filled answer; the caller reads Answer
 * after OK sets DialogResult to true.
 */
using System;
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

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Selecting the whole default once the content renders lets the first keystroke
            // replace it.
            txtAnswer.SelectAll();
            txtAnswer.Focus();
        }
    }
}
