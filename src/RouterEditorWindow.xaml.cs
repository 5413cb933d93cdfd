/*
 * An editing dialog for a router, bound to it through DataContext. The button handler grows or
 * shrinks the router's card list to the count typed in a box that only accepts 1 to 99, and it
 * refuses to shrink while a card to be removed has a link plugged in. Text box edits colour
 * invalid fields red. Closing checks the router's name and every card's addresses again and
 * refuses to close while any of them fails.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NetworkConfigurator
{
    public partial class RouterEditorWindow : Window
    {
        /// <summary>
        /// Written by each edit, then overwritten from the router's data on closing, so only the
        /// closing check decides whether the window may close.
        /// </summary>
        private bool IsFormValid = true;
        private Brush borderBrush;
        private Router r;

        public RouterEditorWindow() { InitializeComponent(); }

        public RouterEditorWindow(Router r, Window parent)
        {
            InitializeComponent();
            borderBrush = NameTextbox.BorderBrush;

            Left = parent.Left + parent.Width / 2 - this.Width / 2;
            Top = parent.Top + parent.Height / 2 - this.Height / 2;
            this.DataContext = r;
            this.r = r;

        }

        private void NumberOfNICsTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Checks the text with the typed characters in place of the selection, or at the
            // caret; anything not parsing to 1-99 is blocked.
            TextBox textBox = (TextBox)sender;
            e.Handled = !IsValid(textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text));
        }

        /// <summary>
        /// Used both while typing and by the button. The text must parse as an int from 1 to 99, so
        /// "0", "100", "" and "-5" all fail.
        /// </summary>
        public static bool IsValid(string str)
        {
            return int.TryParse(str, out int i) && i > 0 && i < 100;

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A box that IsValid refuses, such as an empty one or pasted letters, is ignored
            // rather than parsed.
            if (!IsValid(NumberOfNICsTextbox.Text)) return;

            // Parse succeeds here because TryParse has already accepted the same text. With 4
            // cards, typing 6 grows the list, typing 2 shrinks it, and typing 4 changes nothing.
            int newNumberOfInterfaceCards = int.Parse(NumberOfNICsTextbox.Text);
            if (r.InterfaceCards.Count < newNumberOfInterfaceCards)
            {
                for (int i = r.InterfaceCards.Count; i < newNumberOfInterfaceCards; ++i)
                {
                    // Count grows with each Add, so Index matches position; growing 4 to 6 adds
                    // Index 4 and 5 with IPs .5 and .6 and MACs ending 14 and 15. The last MAC
                    // group is hexadecimal, so it keeps two digits: the eleventh card gets 1A.
                    r.InterfaceCards.Add(new NetworkInterfaceCard
                    {
                        Index = r.InterfaceCards.Count,
                        IPAddress = "192.168.0." + (r.InterfaceCards.Count + 1),
                        MACAddress = "12:34:56:78:91:" + (0x10 + r.InterfaceCards.Count).ToString("X2"),
                        PluggedLink = null
                    });
                }
            }

            // Shrinking is all or nothing: if any card at a position to be removed has a plugged
            // link, nothing is removed. The message then names the position range, such as 2 -> 6
            // when going from 6 cards to 2.
            if (r.InterfaceCards.Count > newNumberOfInterfaceCards)
            {
                if (ExistsLinkInRange(newNumberOfInterfaceCards, r.InterfaceCards.Count))
                {
                    MessageBox.Show("There are occupied network interface cards in the range " + newNumberOfInterfaceCards +
                        " -> " + r.InterfaceCards.Count + ". Unplug the links and try again.");
                    return;
                }

                // i never changes; the condition rereads Count, which falls by one with each
                // RemoveAt at the fixed position. Going from 6 cards to 4 removes position 4
                // twice, dropping the cards that were at 4 and 5.
                for (int i = newNumberOfInterfaceCards; i < r.InterfaceCards.Count;)
                {
                    r.InterfaceCards.RemoveAt(newNumberOfInterfaceCards);
                }
            }
        }

        private bool ExistsLinkInRange(int newNumberOfInterfaceCards, int count)
        {
            // Checks positions from the new count up to, but not including, the old count, which
            // are exactly the cards the shrink would remove.
            for (int i = newNumberOfInterfaceCards; i < count; ++i)
            {
                if (r.InterfaceCards[i].PluggedLink != null) return true;
            }
            return false;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;

            // Same per-box rules as the PC editor: IP and MAC must each give exactly one regex
            // match, and the name must be non-empty.
            switch (textbox.Name)
            {
                case "IPAddressTextbox":
                    if (this.IsValid(textbox.Text, NetworkInterfaceCard.IPAddressRegex))
                    {
                        IsFormValid = true;
                        textbox.BorderBrush = borderBrush;
                    }
                    else
                    {
                        textbox.BorderBrush = Brushes.Red;
                        IsFormValid = false;
                    }
                    break;
                case "MACAddressTextbox":
                    if (this.IsValid(textbox.Text, NetworkInterfaceCard.MACAddressRegex))
                    {
                        IsFormValid = true;
                        textbox.BorderBrush = borderBrush;
                    }
                    else
                    {
                        textbox.BorderBrush = Brushes.Red;
                        IsFormValid = false;
                    }
                    break;
                case "NameTextbox":
                    if (textbox.Text.Length > 0)
                    {
                        IsFormValid = true;
                        textbox.BorderBrush = borderBrush;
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
            // Closing is refused while any field is invalid, not only the last edited one: the
            // name and every card's addresses are checked again here.
            IsFormValid = r.ControlName.Length > 0;
            foreach (NetworkInterfaceCard nic in r.InterfaceCards)
            {
                // The &= makes a failure stick across the loop: once a card fails, later valid
                // cards cannot set the flag back to true.
                IsFormValid &= IsValid(nic.IPAddress, NetworkInterfaceCard.IPAddressRegex) && IsValid(nic.MACAddress, NetworkInterfaceCard.MACAddressRegex);
            }
            if (!IsFormValid)
            {
                MessageBox.Show("Please fill in the form with valid information before closing the window.", "Invalid Form", MessageBoxButton.OK, MessageBoxImage.Error);
                e.Cancel = true;
            }            
        }
    }
}
