using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lupa
{
    /// <summary>
    /// Handles user input events for the Lupa application, including mouse, keyboard, and touch interactions.
    /// Processes actions such as toggling shapes, adjusting zoom, moving and resizing the magnifier,
    /// and toggling transparency. Designed to work with MainWindow.
    /// </summary>
    public class InputHandler
    {
        /// <summary>
        /// Only this window's magnifier, Width, Height, EsCircular and the zoom, move, resize,
        /// transparency, shape and close methods are used; all handlers run on its UI thread.
        /// </summary>
        private readonly MainWindow _mainWindow;
        private bool _isDragging = false;
        /// <summary>
        /// Raised by TouchEnter and lowered by TouchLeave, so it counts the touches currently over
        /// the window.
        /// </summary>
        private int _activeTouches = 0;
        /// <summary>
        /// Set when the transparency toggle fires and cleared only when every touch has left, so
        /// one gesture toggles at most once.
        /// </summary>
        private bool _transparencyChangeActivated = false;

        public InputHandler(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        /// <summary>
        /// Configures inertia for manipulation events to enable smooth movement and resizing of the magnifier.
        /// Sets deceleration rates to control how quickly the magnifier stops after user interaction.
        /// </summary>
        /// <param name="e">Manipulation inertia starting event arguments.</param>
        public void HandleManipulationInertiaStarting(ManipulationInertiaStartingEventArgs e)
        {
            e.TranslationBehavior = new InertiaTranslationBehavior
            {
                InitialVelocity = e.InitialVelocities.LinearVelocity,
                DesiredDeceleration = Config.Inertia.DesiredDeceleration
            };
            e.ExpansionBehavior = new InertiaExpansionBehavior
            {
                InitialVelocity = e.InitialVelocities.ExpansionVelocity,
                DesiredDeceleration = Config.Inertia.ExpansionDeceleration
            };
            e.Handled = true;
        }

        /// <summary>
        /// Handles touch leave events to toggle transparency when four touches are active.
        /// Tracks the number of active touches and ensures transparency toggles only once per gesture.
        /// </summary>
        public void HandleTouchLeave()
        {
            // The check runs after the decrement, so it compares with one less than the threshold
            // and fires when one of four fingers lifts: 4 down, one leaves, 3 remain.
            _activeTouches--;
            // A touch that leaves the window without entering it makes the counter fall below
            // zero; it then never equals the threshold again until enough touches enter.
            if (_activeTouches == Config.UI.TransparencyToggleTouchCount - 1 && !_transparencyChangeActivated)
            {
                _mainWindow.ToggleTransparency();
                _transparencyChangeActivated = true;
            }
            else if (_activeTouches == 0)
            {
                // Re-arms the toggle only after all fingers are up; a partial lift that leaves 1
                // to 3 touches keeps it disarmed.
                _transparencyChangeActivated = false;
            }
        }

        /// <summary>
        /// Handles keyboard input for application controls.
        /// Supports closing (Escape), zooming in (Right arrow or plus keys), zooming out (Left arrow or minus keys),
        /// toggling transparency (Ctrl+Alt+Shift+O), and toggling the magnifier shape (Ctrl+V).
        /// </summary>
        /// <param name="e">Keyboard event arguments.</param>
        public void HandleKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    _mainWindow.CerrarLupa();
                    break;
                case Key.Right:
                case Key.OemPlus:
                case Key.Add:
                    // The delta is relative: the service multiplies zoom by 1 + 0.2, so 2x becomes
                    // 2.4x, then 2.88x, until clamped at 10x.
                    _mainWindow.AdjustZoom(0.2, GetMagnifierCenter());
                    break;
                case Key.Left:
                case Key.OemMinus:
                case Key.Subtract:
                    // Zoom-out multiplies by 0.8, so the steps are not symmetric: 2x goes to 1.6x,
                    // and one Right press then gives 1.92x, not 2x.
                    _mainWindow.AdjustZoom(-0.2, GetMagnifierCenter());
                    break;
                // Requires exactly Ctrl+Alt+Shift; any extra modifier such as Windows makes the
                // equality fail and the key is ignored.
                case Key.O when Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Shift):
                    _mainWindow.ToggleTransparency();
                    break;
                // Exact match on Ctrl alone; a plain V or Ctrl+Shift+V does nothing.
                case Config.UI.ShapeToggleKey when Keyboard.Modifiers == ModifierKeys.Control:
                    _mainWindow.CambiarForma();
                    break;
            }
        }

        /// <summary>
        /// Handles manipulation delta events for moving and resizing the magnifier.
        /// Adjusts zoom for central interactions and resizes the magnifier for border interactions.
        /// </summary>
        /// <param name="e">Manipulation delta event arguments.</param>
        public void HandleManipulationDelta(ManipulationDeltaEventArgs e)
        {
            // The centre is taken before any resize in this delta, so a resize and the move below
            // both work from the pre-resize position.
            var magnifier = _mainWindow.magnifier;
            Point center = GetMagnifierCenter();
            // Extra band, in device-independent pixels, around the lens edge where a pinch resizes
            // rather than zooms.
            double borderTolerance = 20;

            bool isCentralInteraction = IsPointInShape(e.ManipulationOrigin, center, magnifier.Width, magnifier.Height, _mainWindow.EsCircular);
            // The hit area grows by the tolerance on each side: a 100-pixel lens accepts touches
            // out to 70 pixels from its centre in circle mode.
            bool isBorderInteraction = IsPointInShape(e.ManipulationOrigin, center, magnifier.Width + (borderTolerance * 2), magnifier.Height + (borderTolerance * 2), _mainWindow.EsCircular)
                                       && !isCentralInteraction;

            // Exact comparison with 1.0; pure translations report a scale of exactly 1, so
            // dragging never zooms or resizes.
            if (e.DeltaManipulation.Scale.X != 1.0 || e.DeltaManipulation.Scale.Y != 1.0)
            {
                if (isCentralInteraction)
                {
                    // The average of the two axis scales is used as a zoom delta: a pinch of 1.1
                    // by 1.1 gives +0.1, which multiplies the zoom by 1.1.
                    double scaleFactor = (e.DeltaManipulation.Scale.X + e.DeltaManipulation.Scale.Y) / 2.0;
                    _mainWindow.AdjustZoom(scaleFactor - 1.0, center);
                }
                else if (isBorderInteraction || !isCentralInteraction)
                {
                    double targetWidth = magnifier.Width * e.DeltaManipulation.Scale.X;
                    double targetHeight = magnifier.Height * e.DeltaManipulation.Scale.Y;
                    // The width and height are multiplied separately; circle mode later forces
                    // both to the larger of the two.
                    _mainWindow.ResizeMagnifier(targetWidth, targetHeight, center);
                }
            }

            // The move runs after any resize and reads the corner the resize just set, then clamps
            // to the window and refreshes the image.
            _mainWindow.MoveMagnifier(
                Canvas.GetLeft(magnifier) + e.DeltaManipulation.Translation.X,
                Canvas.GetTop(magnifier) + e.DeltaManipulation.Translation.Y
            );
        }

        /// <summary>
        /// Determines if a point is within a specified shape (circular or rectangular).
        /// </summary>
        /// <param name="point">The point to check.</param>
        /// <param name="center">The center of the shape.</param>
        /// <param name="width">The width of the shape.</param>
        /// <param name="height">The height of the shape.</param>
        /// <param name="isCircular">Indicates whether the shape is circular.</param>
        /// <returns>True if the point is within the shape, false otherwise.</returns>
        private bool IsPointInShape(Point point, Point center, double width, double height, bool isCircular)
        {
            if (isCircular)
            {
                // Uses the smaller side as the diameter, so a non-square box is tested as the
                // circle inscribed in it.
                double radius = Math.Min(width, height) / 2;
                double dx = point.X - center.X;
                double dy = point.Y - center.Y;
                // Squared distances are compared to avoid a square root; the boundary counts as
                // inside.
                return (dx * dx + dy * dy) <= radius * radius;
            }
            else
            {
                // Inclusive on all four edges.
                return point.X >= center.X - width / 2 && point.X <= center.X + width / 2 &&
                       point.Y >= center.Y - height / 2 && point.Y <= center.Y + height / 2;
            }
        }

        /// <summary>
        /// Increments the count of active touches for tracking touch interactions.
        /// </summary>
        public void IncrementActiveTouches()
        {
            _activeTouches++;
        }

        /// <summary>
        /// Calculates the center point of the magnifier based on its current position and size.
        /// </summary>
        /// <returns>A *Point* representing the magnifier's center.</returns>
        private Point GetMagnifierCenter()
        {
            var magnifier = _mainWindow.magnifier;
            return new Point(
                Canvas.GetLeft(magnifier) + magnifier.Width / 2,
                Canvas.GetTop(magnifier) + magnifier.Height / 2
            );
        }

        /// <summary>
        /// Handles mouse down events to enable dragging the magnifier.
        /// Captures the mouse to allow smooth movement tracking.
        /// </summary>
        public void HandleMouseDown()
        {
            _isDragging = true;
            // Capture keeps MouseMove and MouseUp coming to the lens even when a fast drag leaves
            // its bounds.
            _mainWindow.magnifier.CaptureMouse();
        }

        /// <summary>
        /// Handles mouse move events to update the magnifier's position when dragging.
        /// </summary>
        /// <param name="e">Mouse event arguments containing the current mouse position.</param>
        public void HandleMouseMove(MouseEventArgs e)
        {
            if (_isDragging)
            {
                // Half the lens size is taken off, so the cursor stays at the lens's centre.
                Point position = e.GetPosition(_mainWindow);
                _mainWindow.MoveMagnifier(position.X - _mainWindow.magnifier.Width / 2, position.Y - _mainWindow.magnifier.Height / 2);
            }
        }

        /// <summary>
        /// Handles mouse up events to stop dragging and release mouse capture.
        /// </summary>
        public void HandleMouseUp()
        {
            _isDragging = false;
            _mainWindow.magnifier.ReleaseMouseCapture();
        }
    }
}
