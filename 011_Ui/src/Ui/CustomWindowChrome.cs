/*
 * A templated control that works as a custom title bar for the Window whose template holds it.
 * Dragging it moves the window, double-clicking toggles maximized, and three named ImageButtons in
 * its template close, minimize or maximize the window. Title and Icon are dependency properties,
 * so they can be bound and styled. Each action finds the window through TemplatedParent and does
 * nothing when that is not a Window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ui
{
   public sealed class CustomWindowChrome : System.Windows.Controls.Control
   {
      /// <summary>
      /// Both properties are registered under names resolved through StringDecoder, and the
      /// wrappers below only call GetValue and SetValue.
      /// </summary>
      public static readonly System.Windows.DependencyProperty TitleProperty = System.Windows.DependencyProperty.Register(StringDecoder.Resolve(-973169627), typeof(string), typeof(CustomWindowChrome));

      public static readonly System.Windows.DependencyProperty IconProperty = System.Windows.DependencyProperty.Register(StringDecoder.Resolve(-973169623), typeof(System.Windows.Media.ImageSource), typeof(CustomWindowChrome));

      private ImageButton closeButton;

      private ImageButton maximizeButton;

      private ImageButton minimizeButton;

      public string Title
      {
         get
         {
            return (string)this.GetValue(CustomWindowChrome.TitleProperty);
         }
         set
         {
            this.SetValue(CustomWindowChrome.TitleProperty, value);
         }
      }

      public System.Windows.Media.ImageSource Icon
      {
         get
         {
            return (System.Windows.Media.ImageSource)this.GetValue(CustomWindowChrome.IconProperty);
         }
         set
         {
            this.SetValue(CustomWindowChrome.IconProperty, value);
         }
      }

      public CustomWindowChrome()
      {
         this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnTitleBarMouseLeftButtonDown);
         this.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.OnTitleBarMouseDoubleClick);
         this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
      }

      /// <summary>
      /// Pointing the default style key at this type makes the control take its look from a theme
      /// style keyed by CustomWindowChrome.
      /// </summary>
      static CustomWindowChrome()
      {
         System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomWindowChrome), new System.Windows.FrameworkPropertyMetadata(typeof(CustomWindowChrome)));
      }

      /// <summary>
      /// A double-click on the bar acts like the maximize button.
      /// </summary>
      private void OnTitleBarMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
         this.OnMaximizeClick(sender, e);
      }

      private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
      {
         // Named template parts exist only once the template is applied, hence the lookup in
         // Loaded; as gives null for a missing part, and the Click hookups need all three.
         this.closeButton = (this.Template.FindName(StringDecoder.Resolve(-973176364), this) as ImageButton);
         this.minimizeButton = (this.Template.FindName(StringDecoder.Resolve(-973169604), this) as ImageButton);
         this.maximizeButton = (this.Template.FindName(StringDecoder.Resolve(-973171764), this) as ImageButton);
         this.closeButton.Click += new System.Windows.RoutedEventHandler(this.OnCloseClick);
         this.minimizeButton.Click += new System.Windows.RoutedEventHandler(this.OnMinimizeClick);
         this.maximizeButton.Click += new System.Windows.RoutedEventHandler(this.OnMaximizeClick);
      }

      /// <summary>
      /// DragMove works only while the left mouse button is held, which is why it runs from
      /// MouseLeftButtonDown.
      /// </summary>
      private void OnTitleBarMouseLeftButtonDown(object sender, System.Windows.Input.MouseEventArgs e)
      {
         System.Windows.Window window = base.TemplatedParent as System.Windows.Window;
         if (window != null)
         {
            window.DragMove();
         }
      }

      private void OnCloseClick(object sender, System.Windows.RoutedEventArgs e)
      {
         System.Windows.Window window = base.TemplatedParent as System.Windows.Window;
         if (window != null)
         {
            window.Close();
         }
      }

      private void OnMinimizeClick(object sender, System.Windows.RoutedEventArgs e)
      {
         System.Windows.Window window = base.TemplatedParent as System.Windows.Window;
         if (window != null)
         {
            window.WindowState = System.Windows.WindowState.Minimized;
         }
      }

      private void OnMaximizeClick(object sender, System.Windows.RoutedEventArgs e)
      {
         System.Windows.Window window = base.TemplatedParent as System.Windows.Window;
         if (window != null)
         {
            // Maximized goes back to Normal; any other state, Minimized included, becomes
            // Maximized.
            if (window.WindowState == System.Windows.WindowState.Maximized)
            {
               window.WindowState = System.Windows.WindowState.Normal;
               return;
            }
            window.WindowState = System.Windows.WindowState.Maximized;
         }
      }
   }
}
