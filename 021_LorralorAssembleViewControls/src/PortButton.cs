/*
 * Extends the standard WPF button with extra dependency properties: an address string, a main
 * image, a second image with its own opacity, an image scale and an integer font size. Styles,
 * templates and bindings can then set these values per button. The class adds no behaviour of its
 * own. Each property stores its value in the WPF property system, and its CLR accessor only wraps
 * GetValue and SetValue.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using Lorralor.Assemble.ViewModel.Ports;

namespace Lorralor.Assemble.View.Controls
{
	public class PortButton : Button
	{
		public PortButton()
			: base()
		{
		}

		/// <summary>
		/// This property has no CLR accessor here, so code reaches it only through GetValue,
		/// SetValue or a binding. Its default is the literal shown.
		/// </summary>
		public static readonly DependencyProperty ModulAddressProperty = DependencyProperty.Register("ModulAddress", typeof(string), typeof(PortButton), new UIPropertyMetadata("Test2"));

		public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(PortButton), new UIPropertyMetadata(null));

		/// <summary>
		/// The default opacity of 0 keeps the value-dependent image invisible until something
		/// raises it.
		/// </summary>
		public static readonly DependencyProperty ValueDependendImageOpacityProperty = DependencyProperty.Register("ValueDependendImageOpacity", typeof(double), typeof(PortButton), new UIPropertyMetadata((double)0));

		public static readonly DependencyProperty ValueDependendImageSourceProperty = DependencyProperty.Register("ValueDependendImageSource", typeof(ImageSource), typeof(PortButton), new UIPropertyMetadata(null));

		public static readonly DependencyProperty ImageScaleProperty = DependencyProperty.Register("ImageScale", typeof(double), typeof(PortButton), new UIPropertyMetadata(1d));
		/// <summary>
		/// This property is registered on PortButton with type int, separate from the inherited
		/// double-typed font size. Code that sees the object as a PortButton gets this one.
		/// </summary>
		public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(int), typeof(PortButton), new UIPropertyMetadata(15));

		public ImageSource ImageSource
		{
			get
			{
				return (ImageSource)GetValue(ImageSourceProperty);
			}
			set
			{
				this.SetValue(ImageSourceProperty, value);
			}
		}

		public double ValueDependendImageOpacity
		{
			get
			{
				return (double)GetValue(ValueDependendImageOpacityProperty);
			}
			set
			{
				this.SetValue(ValueDependendImageOpacityProperty, value);
			}
		}

		public ImageSource ValueDependendImageSource
		{
			get
			{
				return (ImageSource)GetValue(ValueDependendImageSourceProperty);
			}
			set
			{
				this.SetValue(ValueDependendImageSourceProperty, value);
			}
		}

		public double ImageScale
		{
			get
			{
				return (double)GetValue(ImageScaleProperty);
			}
			set
			{
				this.SetValue(ImageScaleProperty, value);
			}
		}
		public int FontSize
		{
			get
			{
				return (int)GetValue(FontSizeProperty);
			}
			set
			{
				this.SetValue(FontSizeProperty, value);
			}
		}
	}
}
