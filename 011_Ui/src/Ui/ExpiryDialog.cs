/*
 * A modal dialog that shows one of two message and OK-label pairs from resources, chosen by
 * RegisterUser, plus an optional date from AvailTime. It reports through DialogResult: true from
 * the OK button, false from the template's close button.
 */
namespace Ui
{
   using System;
   using System.Windows;
   using System.Windows.Controls;

   public sealed partial class ExpiryDialog : Window
   {
      private Nullable<DateTime> AvailTime;
      private Boolean RegisterUser;

      public ExpiryDialog(Nullable<DateTime> AvailTime, Boolean RegisterUser)
      {
         // Borrows the main window's icon, so a main window must already exist.
         Icon = Application.Current.MainWindow.Icon;

         this.DataContext = this;
         this.AvailTime = AvailTime;
         this.RegisterUser = RegisterUser;

         // InitializeComponent creates messageText and okButton, so it has to run before they are
         // set.
         this.InitializeComponent();
         if (RegisterUser)
         {
            messageText.Text = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(StringDecoder.Resolve(-973176734));
            okButton.Content = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(StringDecoder.Resolve(-973176810));
         }
         else
         {
            messageText.Text = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(StringDecoder.Resolve(-973176774));
            okButton.Content = Lorralor.Assemble.ViewModel.Common.Globals.GetResourceValue(StringDecoder.Resolve(-973174805));
         }
         this.Loaded += new RoutedEventHandler(ExpiryDialog_Loaded);

      }

      private void ExpiryDialog_Loaded(object sender, RoutedEventArgs e)
      {
         // The close button belongs to the window template and can only be found once Loaded
         // fires.
         ImageButton closeButton = (ImageButton)this.Template.FindName(StringDecoder.Resolve(-973176364), this);

         closeButton.Click += new RoutedEventHandler(closeButton_Click);
         // With a date the window is 260 high; without one the date label is collapsed and the
         // height shrinks to 200.
         if (AvailTime != null)
         {
            dateText.Text = ((DateTime)AvailTime).ToShortDateString();
            this.Height = 260;
         }
         else
         {
            dateLabel.Visibility = Visibility.Collapsed;
            this.Height = 200;
         }
      }

      void closeButton_Click(object sender, RoutedEventArgs e)
      {
         this.DialogResult = false;
         this.Close();
      }

      private void btn_ok_Click(object sender, RoutedEventArgs e)
      {
         this.DialogResult = true;
         this.Close();
      }

      private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
      {
         // Opens the link with the system's default handler and marks the event handled so it is
         // not routed further.
         System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
         e.Handled = true;
      }
   }
}
