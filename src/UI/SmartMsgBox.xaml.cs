/*
 * A message box control whose OK button, key presses on it and video link each close the window
 * that hosts the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BankIntegrations.UI
{
    /// <summary>
    /// Interaction logic for SmartMsgBox.xaml
    /// </summary>
    public partial class SmartMsgBox : UserControl
    {
        public SmartMsgBox()
        {
            InitializeComponent();
           
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // Invoke at Send priority runs the close synchronously before this handler returns;
            // the control must sit inside a Window, which is found through its Parent.
            Dispatcher.Invoke(new Action(() =>
            {

                Window.GetWindow(this.Parent).Close();

            }), DispatcherPriority.Send);
        }

        /// <summary>
        /// Any key closes the window, since the pressed key is never checked.
        /// </summary>
        private void cmdOk_KeyDown(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
              
                Window.GetWindow(this.Parent).Close();

            }), DispatcherPriority.Send);
        }

        private void lblVideoLink_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
               
                Window.GetWindow(this.Parent).Close();

            }), DispatcherPriority.Send);
        }
    }
}
