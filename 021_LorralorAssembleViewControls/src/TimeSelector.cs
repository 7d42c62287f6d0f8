/*
 * Declares a delegate type for handlers taking a sender and TimeSelectedChangedRoutedEventArgs.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lorralor.Assemble.View.Controls
{
    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);
}
