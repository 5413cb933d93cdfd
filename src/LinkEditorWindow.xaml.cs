using System.Windows;
using System.Windows.Input;

namespace NetworkConfigurator
{
    /// <summary>
    /// Class LinkEditorWindow. Enables link property editing.
    /// </summary>
    public partial class LinkEditorWindow : Window
    {
        private Window parent;

        /// <summary>
        /// LinkEditorWindow constructor. Initializes a newly created instance of the LinkEditorWindow class.
        /// </summary>
        /// <param name="lc">Link control to edit.</param>
        /// <param name="parent">Pointer to configuration area.</param>
        public LinkEditorWindow(LinkControl lc, Window parent)
        {
            InitializeComponent();

            // Centres the dialog on the parent using its Width and Height, which must be set
            // values rather than NaN.
            this.Left = parent.Left + (parent.Width / 2) - (this.Width / 2);
            this.Top = parent.Top + (parent.Height / 2) - (this.Height / 2);

            this.parent = parent;

            // Binding straight to the link means the name takes effect at once and the bandwidth
            // when the window closes, with no cancel.
            this.DataContext = lc;
        }

        /// <summary>
        /// Writes the bandwidth to the link. Its binding updates on LostFocus, which closing the
        /// window does not raise; updating on PropertyChanged would drop a decimal point as soon
        /// as it is typed, since "1." reads back as "1".
        /// </summary>
        /// <param name="sender">Window.</param>
        /// <param name="e">Cancel event args.</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            BandwidthTextBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();
        }

       
        /// <summary>
        /// Handles onlz numbers caracters typed.
        /// </summary>
        /// <param name="sender">Textbox.</param>
        /// <param name="e">Keyboard event args.</param>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The check runs on the text as it would be: the new characters replace the
            // selection, or go in at the caret.
            System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
            e.Handled = !IsValid(textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text));
        }

        /// <summary>
        /// Checks text validity.
        /// </summary>
        /// <param name="str">Input text.</param>
        /// <returns>True, if str is valid; otherwise, false.</returns>
        public static bool IsValid(string str)
        {
            float temp;

            if (float.TryParse(str, out temp))
            {
                // Only the upper limit is checked here; zero passes although it is below
                // BandwidthLowerLimit.
                if ((temp >= 0.0f && temp <= LinkControl.BandwidthUpperLimit) == true)
                {
                    return true;
                }

                return false;
            }

            return false;
        }
    }
}
