/*
 * Zooms and pans a border's single child through one scale and one translate transform, which are
 * installed on each child as it is assigned and shared by all the mouse handlers. Wheel events
 * change the scale and shift the translation so that the point under the pointer stays put. A
 * left-button drag captures the mouse on the child and moves the translation from where it stood
 * at the press. A right click resets both transforms.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace General.Helpers
{
    /// <summary>
    /// A border whose child zooms with the mouse wheel about the pointer, pans with a left-button
    /// drag, and returns to its first size and place on a right click.
    /// </summary>
    public class ZoomBorder : Border
    {
        private const double ZoomStep = 1.2;

        private readonly ScaleTransform scale = new ScaleTransform();
        private readonly TranslateTransform translate = new TranslateTransform();
        private Point dragStart;
        private Point dragOrigin;

        public ZoomBorder()
        {
            MouseWheel += OnMouseWheel;
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            MouseLeftButtonUp += OnMouseLeftButtonUp;
            MouseMove += OnMouseMove;
            MouseRightButtonDown += OnMouseRightButtonDown;
        }

        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                if (value != null)
                {
                    // Scale comes before translate, so a child point p lands at scale*p +
                    // translate; the wheel's offset formula depends on this order.
                    var group = new TransformGroup();
                    group.Children.Add(scale);
                    group.Children.Add(translate);
                    value.RenderTransform = group;
                    // An origin of (0,0) scales about the child's top-left corner, which the
                    // wheel's offset formula assumes.
                    value.RenderTransformOrigin = new Point(0, 0);
                }
                base.Child = value;
            }
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Child == null)
                return;

            // The point under the pointer, in the child's own coordinates, stays under the pointer.
            Point position = e.GetPosition(Child);
            // Any positive delta zooms in by 1.2, and any other delta, zero included, zooms out by
            // the same factor, whatever the wheel's step size.
            double factor = e.Delta > 0 ? ZoomStep : 1 / ZoomStep;
            double oldScale = scale.ScaleX;
            double newScale = oldScale * factor;

            scale.ScaleX = scale.ScaleY = newScale;
            // For example, at scale 1 a wheel-up over child point (100, 50) gives scale 1.2 and
            // moves the translation by -20 and -10, so 1.2*100 - 20 still equals the old 100.
            translate.X += position.X * (oldScale - newScale);
            translate.Y += position.Y * (oldScale - newScale);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Child == null)
                return;

            // Drag positions are taken in the border's coordinates, so the child's own transform
            // does not affect them.
            dragStart = e.GetPosition(this);
            dragOrigin = new Point(translate.X, translate.Y);
            // Capture marks a drag in progress for OnMouseMove and keeps move events coming while
            // the pointer is outside the border.
            Child.CaptureMouse();
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Child?.ReleaseMouseCapture();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Child == null || !Child.IsMouseCaptured)
                return;

            Vector moved = e.GetPosition(this) - dragStart;
            // The offset is set from the press-time origin plus the total movement, not added up
            // per event, so it cannot drift.
            translate.X = dragOrigin.X + moved.X;
            translate.Y = dragOrigin.Y + moved.Y;
        }

        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            scale.ScaleX = scale.ScaleY = 1;
            translate.X = translate.Y = 0;
        }
    }
}
