/*
 * An editing dialog for a PC, bound to it through DataContext, that checks the name, IP and MAC
 * text boxes. Each edit either colours its box red or restores the saved border, and it sets the
 * shared validity flag. The closing handler then checks all three boxes again and refuses to close
 * while any of them fails.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NetworkConfigurator
{
    /// <summary>
    /// Interaction logic for PCEditorWindow.xaml
    /// </summary>
    public partial class PCEditorWindow : Window
    {
        /// <summary>
        /// One flag serves every field; closing sets it again from all of them.
        /// </summary>
        private bool IsFormValid = true;
        private Window parent;
        /// <summary>
        /// The border brush NameTextbox has at construction, reused to restore any box that becomes
        /// valid again.
        /// </summary>
        private Brush borderBrush;


        public PCEditorWindow(PC pc, Window parent)
        {
            InitializeComponent();
            borderBrush = NameTextbox.BorderBrush;

            // Centres the dialog over the given parent as parent.Left + parent.Width / 2 - Width /
            // 2, and likewise for Top.
            Left = parent.Left + parent.Width / 2 - this.Width / 2;
            Top = parent.Top + parent.Height / 2 - this.Height / 2;
            this.parent = parent;

            DataContext = pc;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;

            // Boxes are told apart by their XAML name; a box with any other name falls to default
            // and changes nothing.
            switch (textbox.Name)
            {
                case "IPAddressTextbox":
                    if (IsValid(textbox.Text, NetworkInterfaceCard.IPAddressRegex))
                    {
                        textbox.BorderBrush = borderBrush;
                        IsFormValid = true;
                    }
                    else
                    {
                        textbox.BorderBrush = Brushes.Red;
                        IsFormValid = false;
                    }
                    break;
                case "MACAddressTextbox":
                    if (IsValid(textbox.Text, NetworkInterfaceCard.MACAddressRegex))
                    {
                        textbox.BorderBrush = borderBrush;
                        IsFormValid = true;
                    }
                    else
                    {
                        textbox.BorderBrush = Brushes.Red;
                        IsFormValid = false;
                    }
                    break;
                // The name only has to be non-empty, so a single space passes.
                case "NameTextbox":
                    if (textbox.Text.Length > 0)
                    {
                        textbox.BorderBrush = borderBrush;
                        IsFormValid = true;
                    }
                    else
                    {
                        textbox.BorderBrush = Brushes.Red;
                        IsFormValid = false;
                    }
                    break;
                default:
                    break;
            }
        }

        private bool IsValid(string text, string pattern)
        {
            Regex rgx = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            if (rgx.Matches(text).Count == 1)
                return true;
            else
                return false;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is refused while any field is invalid, not only the last edited one.
            IsFormValid = NameTextbox.Text.Length > 0 && IsValid(IPAddressTextbox.Text, NetworkInterfaceCard.IPAddressRegex) && IsValid(MACAddressTextbox.Text, NetworkInterfaceCard.MACAddressRegex);
            if (!IsFormValid)
            {
                e.Cancel = true;
                MessageBox.Show(this, "Form is Invalid.");
            }
        }
    }
}
