/*
 * Makes every TextBox in the application select all of its text whenever it receives keyboard
 * focus.
 */
using System.Windows;
using System.Windows.Controls;

namespace Accounts
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // A class handler on TextBox applies to every TextBox instance in any window, so no
            // window needs its own focus wiring.
            EventManager.RegisterClassHandler(
                typeof(TextBox),
                TextBox.GotKeyboardFocusEvent,
                new RoutedEventHandler(TextBox_GotFocus));

            base.OnStartup(e);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
    }
}
