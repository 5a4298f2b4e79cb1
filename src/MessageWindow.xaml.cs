/*
 * Shows a message and a title in a small window. The user can drag the window with the left mouse
 * button, it places itself over the application's main window when loaded, and it closes through
 * its close or OK button or the Escape key.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace AIPhotoUpscaler;

/// <summary>
/// Interaction logic for MessageWindow.xaml
/// </summary>
public partial class MessageWindow : Window
{
    bool isCloseClicked = false;

    public MessageWindow(string msg, string title)
    {
        InitializeComponent();
        txtBlk_msg.Text = msg;
        txtBlk_title.Text = title;
    }

    private void OnCloseClicked(object sender, RoutedEventArgs e)
    {
        isCloseClicked = true;
        Close();
    }

    /// <summary>
    /// Calls the base handler, then lets the user move the window by dragging it.
    /// </summary>
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        DragMove();
    }

    private void window_loaded(object sender, RoutedEventArgs e)
    {
        double top = 0, left = 0;
        var parentWindow = Application.Current.MainWindow;
        // A maximized main window is treated as starting at the screen origin, because Left and
        // Top of a maximized window hold its restored position.
        if (parentWindow.WindowState == WindowState.Maximized)
        {
            left = top = 0;
        }
        else
        {
            left = parentWindow.Left;
            top = parentWindow.Top;
        }

        // Centers this window over the main window, using its shown size, which for a maximized
        // window is the screen's. For example, a main window at (100,50) sized 1000x600 and a
        // 300x150 message give Left 450 and Top 275.
        Left = left + (parentWindow.ActualWidth - ActualWidth) / 2;
        Top = top + (parentWindow.ActualHeight - ActualHeight) / 2;
    }

    private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        // Opens the link's address through the shell, which uses the user's default handler for
        // it.
        ProcessStartInfo sInfo = new ProcessStartInfo(e.Uri.AbsoluteUri);
        sInfo.UseShellExecute = true;
        Process.Start(sInfo);
        e.Handled = true;
    }

    private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            this.DragMove();
        }
    }

    private void OnDeactivated(object sender, EventArgs e)
    {
    }

    private void OnOkClicked(object sender, RoutedEventArgs e)
    {
        isCloseClicked = true;
        Close();
    }

    /// <summary>
    /// Escape closes the window in the same way as the close button; other keys are ignored.
    /// </summary>
    private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Escape:
                isCloseClicked = true;
                Close();
                break;
        }
    }
}
