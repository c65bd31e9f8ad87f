using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace BatteryStatusXamarin.Pages.Controls
{
	/// <summary>
    /// This is the button control with icon.
    /// It also contains the icon image.
    /// </summary>
    public partial class IconButton : ContentView
    {
		/// <summary>
        /// Bindable Properties
        /// </summary>
		public static BindableProperty BackgroundProperty =
			BindableProperty.Create("Background", typeof(Color), typeof(IconButton), Color.Gray, BindingMode.OneWay, null, OnBackgroundChanged);


		/// <summary>
		/// Text property
		/// </summary>
        public static BindableProperty TextProperty =
			BindableProperty.Create("Text", typeof(string), typeof(IconButton), null, BindingMode.OneWay, null, OnTextChanged);

		/// <summary>
        /// Icon image source property
        /// </summary>
		public static BindableProperty IconProperty =
			BindableProperty.Create("Icon", typeof(string), typeof(IconButton), null, BindingMode.OneWay, null, OnIconChanged);

		/// <summary>
		///  Command property
		/// </summary>
        public static BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof(ICommand), typeof(IconButton), null, BindingMode.OneWay, null, OnCommandChanged);

		/// <summary>
        /// Command parameter property
        /// </summary>
        public static BindableProperty CommandParameterProperty =
           BindableProperty.Create("CommandParameter", typeof(Object), typeof(IconButton), null, BindingMode.OneWay, null, OnCommandParameterChanged);

		/// <summary>
        /// Background pressed color
        /// </summary>
        public static BindableProperty BackgroundColorPressedProperty =
            BindableProperty.Create("BackgroundColorPressed", typeof(Color), typeof(IconButton), Color.FromHex("33000000"), BindingMode.OneWay, null, null);


		/// <summary>
        /// Text align property
        /// </summary>
        public static BindableProperty TextAlignProperty =
            BindableProperty.Create("TextAlign", typeof(LayoutOptions), typeof(IconButton), LayoutOptions.Start, BindingMode.OneWay, null, OnTextAlignChanged);

		/// <summary>
		/// Font size property
		/// </summary>
        public static BindableProperty FontSizeProperty =
            BindableProperty.Create("FontSize", typeof(double), typeof(IconButton), 18.0, BindingMode.OneWay, null, OnFontSizeChanged);



        // Constructor
        public IconButton()
        {
            // Property-changed callbacks do not fire for default values. Icon is still null here,
            // so this hides the image to match that state. OnIconChanged takes over once Icon is
            // set.
            InitializeComponent();

            //If Icon is null or empty string, make this invisibility. 
            if (string.IsNullOrWhiteSpace(Icon))
            {
                Image1.IsVisible = false;

                // This drops the 12-unit gap that the XAML puts before the text, so the label
                // starts at the left edge when there is no icon.
                LabelGrid.Padding = new Thickness(0);//remove left space.
            }
        }

        #region Background

        /// <summary>
		/// Background property for binding.
		/// </summary>
		public Color Background
        {
            get { return (Color)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }


        /// <summary>
		/// Background property changed handler
		/// </summary>
		/// <param name="bindable"></param>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		static void OnBackgroundChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as IconButton).layoutRoot.BackgroundColor = (Color)newValue;

        }
        #endregion

        #region Text

        /// <summary>
		/// Text property for binding.
		/// </summary>
		public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
		/// Text property changed handler
		/// </summary>
		/// <param name="bindable"></param>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as IconButton).TextLabel.Text = newValue == null ? null : newValue.ToString();
        }
        #endregion

        #region Icon

        /// <summary>
		/// Icon property for binding.
		/// </summary>
		public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        static void OnIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The cast assumes this callback is only registered on IconButton. It is null for any
            // other type, and the next member access would throw.
            IconButton iconButton = (bindable as IconButton);

            string newvalue = newValue == null ? null : newValue.ToString();


            // The string is treated as a file path for the platform image loader.
            iconButton.Image1.Source = ImageSource.FromFile(newvalue);


            // Null, empty and whitespace-only names all hide the image and remove the gap. The
            // source is still assigned above.
            if (string.IsNullOrWhiteSpace(newvalue))
            {

                iconButton.Image1.IsVisible = false;//make this invisible

                iconButton.LabelGrid.Padding = new Thickness(0);//remove left space.
            }
            else
            {
                iconButton.Image1.IsVisible = true;

                // Keep this value the same as the LabelGrid padding in the XAML. Otherwise the gap
                // changes once an icon is set.
                iconButton.LabelGrid.Padding = new Thickness(12, 0, 0, 0);
            }
        }
        #endregion

        #region Command

        /// <summary>
		/// Command property for binding.
		/// </summary>
		public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
		/// Command property changed handler
		/// </summary>
		/// <param name="bindable"></param>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as IconButton).TapGesture.Command = (ICommand)newValue;
        }
        #endregion

        #region Command Parameter

        /// <summary>
        /// A command parameter
        /// </summary>
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }


        /// <summary>
        /// Command Parameter Changed
        /// </summary>
        /// <param name="bindable">Bindable.</param>
        /// <param name="oldvalue">Oldvalue.</param>
        /// <param name="newvalue">Newvalue.</param>
        static void OnCommandParameterChanged(BindableObject bindable, object oldvalue, object newvalue)
        {

            (bindable as IconButton).TapGesture.CommandParameter = newvalue;
        }

        #endregion

        #region Background Color Pressed

        /// <summary>
		/// Background color pressed
		/// </summary>
		public Color BackgroundColorPressed
        {
            get { return (Color)GetValue(BackgroundColorPressedProperty); }
            set { SetValue(BackgroundColorPressedProperty, value); }
        }

        #endregion

        #region TextAlign

        /// <summary>
        /// Gets or sets the text align.
        /// </summary>
        /// <value>The text align.</value>
        public LayoutOptions TextAlign
        {
            get { return (LayoutOptions)GetValue(TextAlignProperty); }
            set { SetValue(TextAlignProperty, value); }
        }


        /// <summary>
        /// TextAlign Changed
        /// </summary>
        /// <param name="bindable">Bindable.</param>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        static void OnTextAlignChanged(BindableObject bindable, object oldValue, object newValue)
        {

            IconButton button = bindable as IconButton;

            // The unboxing cast is safe because the property is declared with type LayoutOptions.
            LayoutOptions textAlign = (LayoutOptions)newValue;

            // Equals compares both the alignment and the expand flag. StartAndExpand therefore
            // matches no branch, and neither do Fill or any other value. In those cases the label
            // keeps its previous layout.
            if (textAlign.Equals(LayoutOptions.Start))
            {
                //Start
                button.TextLabel.HorizontalOptions = LayoutOptions.Start;

                button.TextLabel.XAlign = TextAlignment.Start;

                Grid.SetColumn(button.LabelGrid, 1);

                Grid.SetColumnSpan(button.LabelGrid, 1);

            }
            else if (textAlign.Equals(LayoutOptions.Center))
            {

                ///Center
                button.TextLabel.HorizontalOptions = LayoutOptions.Center;

                button.TextLabel.XAlign = TextAlignment.Center;

                // For centred text the label grid spans both columns, so the text centres on the
                // full button width, including the icon column, rather than only the text column.
                Grid.SetColumn(button.LabelGrid, 0);

                Grid.SetColumnSpan(button.LabelGrid, 2);

            }
            else if (textAlign.Equals(LayoutOptions.End))
            {
                //End
                button.TextLabel.HorizontalOptions = LayoutOptions.End;

                button.TextLabel.XAlign = TextAlignment.End;

                // Start and End keep the label in the text column, to the right of the icon. This
                // resets the span in case Center set it to 2 earlier.
                Grid.SetColumn(button.LabelGrid, 1);

                Grid.SetColumnSpan(button.LabelGrid, 1);

            }
        }

        #endregion

        #region FontSize

        /// <summary>
		/// Gets or sets the size of the font.
		/// </summary>
		/// <value>The size of the font.</value>
		public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }


        /// <summary>
		/// FontSize Changed
		/// </summary>
		/// <param name="bindable">Bindable.</param>
		/// <param name="oldValue">Old value.</param>
		/// <param name="newValue">New value.</param>
		static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as IconButton).TextLabel.FontSize = (double)newValue;

        }

        #endregion

        #region Event Handlers

        /// <summary>
		/// Buttons the tapped.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		async void ButtonTapped(object sender, EventArgs e)
        {
            Color originalColor = this.Background;


            // The colour is captured before darkening so it can be restored afterwards.
            // AddLuminosity(-0.1) lowers HSL luminosity by 0.1; for the default Gray, about 0.5
            // becomes about 0.4.
            this.Background = originalColor.AddLuminosity(-0.1);
            // The darker colour stays for 150 ms, and the handler returns to the caller while it
            // waits. The bound Command is run by the gesture recognizer itself, not by this
            // handler.
            await Task.Delay(150);

            this.Background = originalColor;
        }

        #endregion
    }
}
