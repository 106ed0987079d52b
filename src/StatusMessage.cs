using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MGSILauncher
{
    /// <summary>
    /// The status line of a window: a message with its icon, which a control's Tag text replaces
    /// while the mouse is over that control.
    /// </summary>
    public class StatusMessage
    {
        public enum MessageType { INFORMATION, WARNING }

        private readonly TextBlock MessageText;
        private readonly System.Windows.Controls.Image MessageIcon;
        private string CurrentMessage;
        private ImageSource CurrentIcon;

        public StatusMessage(TextBlock text, System.Windows.Controls.Image icon)
        {
            MessageText = text;
            MessageIcon = icon;
        }

        public void Message(string message, MessageType type)
        {
            CurrentMessage = message;
            CurrentIcon = SystemIcon(type == MessageType.WARNING ? SystemIcons.Warning : SystemIcons.Information);
            ClearInfo();
        }

        public void UpdateStatusBarInfo(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element && element.Tag is string info)
            {
                MessageText.Text = info;
                MessageIcon.Source = SystemIcon(SystemIcons.Information);
            }
        }

        public void ClearInfo()
        {
            MessageText.Text = CurrentMessage;
            MessageIcon.Source = CurrentIcon;
        }

        public void ClearAll()
        {
            CurrentMessage = null;
            CurrentIcon = null;
            ClearInfo();
        }

        private static ImageSource SystemIcon(Icon icon)
        {
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
