/*
 * Stand-in for the Hardcodet.NotifyIcon.Wpf tray icon library, which the package registry does not
 * serve. It holds only the members AdsHelper calls. There is no real notification-area icon: the
 * balloons are shown in a WPF Popup that closes itself after its timeout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public class TaskbarIcon : FrameworkElement
    {
        public static readonly RoutedEvent TrayMouseDoubleClickEvent = EventManager.RegisterRoutedEvent(
            "TrayMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public event RoutedEventHandler TrayMouseDoubleClick
        {
            add { AddHandler(TrayMouseDoubleClickEvent, value); }
            remove { RemoveHandler(TrayMouseDoubleClickEvent, value); }
        }

        /// <summary>
        /// Shows the element in a popup at the bottom right of the screen and closes it after
        /// timeout milliseconds; a null timeout leaves it open.
        /// </summary>
        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            var popup = new Popup
            {
                Child = balloon,
                PopupAnimation = animation,
                AllowsTransparency = true,
                Placement = PlacementMode.AbsolutePoint,
                HorizontalOffset = SystemParameters.WorkArea.Right,
                VerticalOffset = SystemParameters.WorkArea.Bottom,
                IsOpen = true
            };
            if (timeout == null)
                return;
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout.Value) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                popup.IsOpen = false;
            };
            timer.Start();
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            var text = new TextBlock { Text = title + Environment.NewLine + message, Padding = new Thickness(8) };
            var border = new Border { Child = text, Background = SystemColors.InfoBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1) };
            ShowCustomBalloon(border, PopupAnimation.Fade, 4000);
        }
    }
}
