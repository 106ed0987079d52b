using System.Windows;

namespace MGSILauncher
{
    /// <summary>
    /// Asks one question and takes a line of text as the answer.
    /// </summary>
    public partial class DialogTextInput : Window
    {
        public string Answer { get { return txtAnswer.Text; } }

        public DialogTextInput(string question, string title, string defaultAnswer)
        {
            InitializeComponent();
            Title = title;
            txtQuestion.Text = question;
            txtAnswer.Text = defaultAnswer;
        }

        public bool? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }

        private void Ok(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
