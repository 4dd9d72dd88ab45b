namespace weldaVo.iwFilePicker.ErrorBar
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;

  /// <summary>
  /// Interaction logic for FilePickerErrorBar.xaml
  /// </summary>
  public partial class FilePickerErrorBar : UserControl, IFilePickerErrorBarView
  {

    /// <summary>
    /// The error text property
    /// </summary>
    public static readonly DependencyProperty ErrorTextProperty =
      DependencyProperty.Register("ErrorText", typeof(string), typeof(FilePickerErrorBar), new PropertyMetadata(string.Empty));

    /// <summary>
    /// The button back ground property
    /// </summary>
    public static readonly DependencyProperty ButtonBackGroundProperty =
      DependencyProperty.Register("ButtonBackGround", typeof(Brush), typeof(FilePickerErrorBar), new FrameworkPropertyMetadata(SystemColors.ControlBrush));

    /// <summary>
    /// The button error visibility property
    /// </summary>
    public static readonly DependencyProperty ButtonVisibilityProperty =
     DependencyProperty.Register("ButtonVisibility", typeof(Visibility), typeof(FilePickerErrorBar), new PropertyMetadata(Visibility.Visible));

    /// <summary>
    /// The button text property
    /// </summary>
    public static readonly DependencyProperty ButtonTextProperty =
    DependencyProperty.Register("ButtonText", typeof(string), typeof(FilePickerErrorBar), new PropertyMetadata(string.Empty));

    /// <summary>
    /// The button font weight property
    /// </summary>
    public static readonly DependencyProperty ButtonFontWeightProperty =
      DependencyProperty.Register("ButtonFontWeight", typeof(FontWeight), typeof(FilePickerErrorBar), new PropertyMetadata(FontWeights.Normal));

    /// <summary>
    /// The button fore ground property
    /// </summary>
    public static readonly DependencyProperty ButtonForeGroundProperty =
      DependencyProperty.Register("ButtonForeGround", typeof(Brush), typeof(FilePickerErrorBar), new FrameworkPropertyMetadata(SystemColors.ControlTextBrush));

    /// <summary>
    /// The button font size property
    /// </summary>
    public static readonly DependencyProperty ButtonFontSizeProperty =
      DependencyProperty.Register("ButtonFontSize", typeof(double), typeof(FilePickerErrorBar), new FrameworkPropertyMetadata(12d));

    /// <summary>
    /// Initializes a new instance of the <see cref="FilePickerErrorBar" /> class.
    /// </summary>
    public FilePickerErrorBar()
    {
      // The button is only available after InitializeComponent has run, so the click handler is
      // attached afterwards.
      InitializeComponent();
      //Subscribe for the button click
      FilePickerErrorButton.Click += FilePickerErrorButton_Click;
    }

    /// <summary>
    /// FilePickers the error button click.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void FilePickerErrorButton_Click(object sender, RoutedEventArgs e)
    {
      //Invoke the button click event
      FilePickerError_ButtonClick?.Invoke(this, e);
    }


    /// <summary>
    /// Error Button event is raised which returns the error message to the file picker wizard.
    /// </summary>
    public event RoutedEventHandler FilePickerError_ButtonClick;

    /// <summary>
    /// Gets or sets the error text.
    /// </summary>
    /// <value>
    /// The error text.
    /// </value>
    public string ErrorText
    {
      get { return (string)GetValue(ErrorTextProperty); }
      set { SetValue(ErrorTextProperty, value); }
    }
    /// <summary>
    /// Gets or sets the button back ground.
    /// </summary>
    /// <value>
    /// The button back ground.
    /// </value>
    public Brush ButtonBackGround
    {
      // Defaults to the system control brush until a caller sets another.
      get { return (Brush)GetValue(ButtonBackGroundProperty); }
      set { SetValue(ButtonBackGroundProperty, value); }
    }

    /// <summary>
    /// Gets or sets the button text.
    /// </summary>
    /// <value>
    /// The button text.
    /// </value>
    public string ButtonText
    {
      // Defaults to empty, so the button shows no text until one is set.
      get { return (string)GetValue(ButtonTextProperty); }
      set { SetValue(ButtonTextProperty, value); }
    }

    /// <summary>
    /// Gets or sets the button font weight.
    /// </summary>
    /// <value>
    /// The button font weight.
    /// </value>
    public FontWeight ButtonFontWeight
    {
      // Defaults to normal weight.
      get { return (FontWeight)GetValue(ButtonFontWeightProperty); }
      set { SetValue(ButtonFontWeightProperty, value); }
    }

    /// <summary>
    /// Gets or sets the button fore ground.
    /// </summary>
    /// <value>
    /// The button fore ground.
    /// </value>
    public Brush ButtonForeGround
    {
      // Defaults to the system control text brush.
      get { return (Brush)GetValue(ButtonForeGroundProperty); }
      set { SetValue(ButtonForeGroundProperty, value); }
    }

    /// <summary>
    /// Gets or sets the button font size.
    /// </summary>
    /// <value>
    /// The button font size.
    /// </value>
    public double ButtonFontSize
    {
      // Defaults to 12 device-independent units.
      get { return (double)GetValue(ButtonFontSizeProperty); }
      set { SetValue(ButtonFontSizeProperty, value); }
    }

    /// <summary>
    /// The button is visible by default. Collapse it for errors that offer no action.
    /// </summary>
    public Visibility ButtonVisibility
    {
      get { return (Visibility)GetValue(ButtonVisibilityProperty); }
      set { SetValue(ButtonVisibilityProperty, value); }
    }


    /// <summary>
    /// Gets or sets the data context.
    /// </summary>
    /// <value>
    /// The data context.
    /// </value>
    object IFilePickerErrorBarView.DataContext { get => DataContext; set => this.DataContext = value; }
  }
}
