/*
 * A dialog edits a Switch's port count and mininet ID and opens centered over its owner window.
 * Each text box turns its border red while its content is invalid, and PreviewTextInput blocks
 * keystrokes that would make the port count unparsable. Button_Click checks the whole form through
 * IsFormValid, rejects zero and counts below the occupied ports, resizes the switch's PortsList to
 * match, and then writes both values back before closing. Window_Closing refuses to close while
 * the form is invalid, so closing by any route needs a valid form, but only Button_Click changes
 * the switch.
 */
namespace NetworkConfigurator
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for SwitchEditorWindow.xaml
    /// </summary>
    public partial class SwitchEditorWindow : Window
    {
        /// <summary>
        /// Default border brush, taken from NameTextbox in the constructor and put back whenever a
        /// box becomes valid again.
        /// </summary>
        private Brush borderBrush;
        private Window parent;
        private Switch sw;

        /// <summary>
        /// Eight groups of exactly two decimal digits joined by colons, e.g.
        /// "00:00:00:00:00:00:00:01"; letters never match.
        /// </summary>
        private const string mininetIDRegEx = "^([0-9]{2}:){7}[0-9]{2}$";

        public SwitchEditorWindow(Switch s, Window parent)
        {
            InitializeComponent();
            this.parent = parent;
            sw = s;
            // Centers on the owner using the declared widths, e.g. owner Left 100 and Width 800
            // with a 400-wide dialog gives Left 100 + 400 - 200 = 300.
            this.Left = parent.Left + (parent.Width / 2) - (this.Width / 2);
            this.Top = parent.Top + (parent.Height / 2) - (this.Height / 2);
            //vezujem ceo kao zbog controlname textboxa
            this.DataContext = s;
            // The ID and port count are copied into the boxes, not bound, so edits reach the
            // switch only when Button_Click writes them back.
            MininetIDTextbox.Text = s.MininetID;
            NumberOfPortsTextbox.Text = s.NumberOfPorts.ToString();
            borderBrush = NameTextbox.BorderBrush;
            NumberOfPortsTextbox.BorderBrush = borderBrush;

        }
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox.Text.Length > 0)
            {
                textbox.BorderBrush = borderBrush;
                return;
            }
            textbox.BorderBrush = Brushes.Red;
        }
        /// <summary>
        /// Accepts anything Int32.TryParse accepts with default styles, so a leading sign such as
        /// "-3" passes too.
        /// </summary>
        private bool IsValid(string text)
        {
            int erg;
            if(!Int32.TryParse(text,out erg))
            {
                return false;
            }
            return true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // IsFormValid guarantees the port text parses, pasted text included.
            if (!IsFormValid()) return;
            int n = Int32.Parse(NumberOfPortsTextbox.Text);
            if (n == 0)
            {
                MessageBox.Show("Please input a number greater than 0.");
                return;
            }
            // The port count cannot drop below the ports in use, e.g. with 3 occupied an entry of
            // 2 is refused and the box turns red.
            if(n < sw.NumberOfOccupiedPorts)
            {
                NumberOfPortsTextbox.BorderBrush = Brushes.Red;
                MessageBox.Show(String.Format("There are {0} occupied ports. Unplug then and try again.", sw.NumberOfOccupiedPorts));
                return;
            }
            if (n >= sw.NumberOfOccupiedPorts)
            {
                // Growing pads with null entries, e.g. 4 slots raised to 6 adds nulls at indices 4
                // and 5.
                if (n > sw.PortsList.Count)
                {
                    for (int i = sw.PortsList.Count; i < n; i++)
                    {
                        sw.PortsList.Add(null);
                    }
                }
                else
                {
                    // Shrinking drops the slots from n to the end, so the kept ports stay in place.
                    sw.PortsList.RemoveRange(n, sw.PortsList.Count - n);
                }
            }
            // PortsList now holds exactly n slots, as NumberOfPorts says.
            sw.NumberOfPorts = n;
            // IsFormValid has already checked the ID against mininetIDRegEx.
            sw.MininetID = MininetIDTextbox.Text;



            this.Close();
        }

        /// <summary>
        /// Runs on every close, including the Close call in Button_Click, where the form has just
        /// passed the same check.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsFormValid())
            {
                return;
            }
            e.Cancel = true;
            MessageBox.Show(this, "Form is invalid.");
            return;
        }

        /// <summary>
        /// Also catches pasted text, which PreviewTextInput lets through.
        /// </summary>
        private void NumberOfPortsTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsValid(NumberOfPortsTextbox.Text))
            {
                NumberOfPortsTextbox.BorderBrush = Brushes.Red;
                return;
            }
            NumberOfPortsTextbox.BorderBrush = borderBrush;
        }

        private void NumberOfPortsTextbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Validation runs on the text that would result from the new input, which replaces
            // the selection or goes in at the caret, and rejected keystrokes are swallowed. Pasted
            // text is not checked here.
            e.Handled = !IsValid(NumberOfPortsTextbox.Text.Remove(NumberOfPortsTextbox.SelectionStart, NumberOfPortsTextbox.SelectionLength).Insert(NumberOfPortsTextbox.SelectionStart, e.Text));
        }

        /// <summary>
        /// Only the ID check marks its box red here; the name and port boxes are marked by their
        /// own TextChanged handlers.
        /// </summary>
        private bool IsFormValid()
        {
            //je li ima bilo sta u Nameu
            if (NameTextbox.Text.Length == 0)
            {
                return false;
            }
            if (!IsValid(NumberOfPortsTextbox.Text))
            {
                return false;
            }
            // With both anchors the pattern matches at most once, so zero means the whole text is
            // not a valid ID.
            int n = System.Text.RegularExpressions.Regex.Matches(MininetIDTextbox.Text, mininetIDRegEx).Count;
            if (n == 0)
            {
                MininetIDTextbox.BorderBrush = Brushes.Red;
                return false;
            }
            return true;
        }

        private void MininetIDTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int n = System.Text.RegularExpressions.Regex.Matches(MininetIDTextbox.Text, mininetIDRegEx).Count;
            if (n == 0)
            {
                MininetIDTextbox.BorderBrush = Brushes.Red;
                return;
            }
            MininetIDTextbox.BorderBrush = borderBrush;
        }
    }
}
