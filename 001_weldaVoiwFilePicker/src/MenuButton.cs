using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace weldaVo.iwFilePicker
{
    /// <summary>
    /// A button of the navigation bar: an icon and a text (<see cref="Txt"/>), which the bar
    /// blanks when it collapses. While the pointer is over a button that is not selected, its
    /// text shows the hover background.
    /// </summary>
    public class MenuButton : Button
    {
        private readonly Image _image = new Image { Width = 16, Height = 16, Margin = new Thickness(12, 0, 8, 0) };

        public MenuButton()
        {
            Txt = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_image);
            panel.Children.Add(Txt);
            Content = panel;
        }

        public TextBlock Txt { get; }

        public string Text
        {
            get => Txt.Text;
            set => Txt.Text = value;
        }

        public BitmapImage Image
        {
            get => _image.Source as BitmapImage;
            set => _image.Source = value;
        }

        public Brush HoverBackground { get; set; }

        public bool IsMenuButtonSelected { get; set; }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (!IsMenuButtonSelected && HoverBackground != null)
            {
                Txt.Background = HoverBackground;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (!IsMenuButtonSelected)
            {
                Txt.Background = Background;
            }
        }
    }
}
