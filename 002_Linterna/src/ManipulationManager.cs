/*
 * Moves and resizes the shape's hole: mouse drags translate it by the change in pointer position,
 * while touch manipulations translate it, scale it by their horizontal factor and continue with
 * inertia after release. Positions are measured relative to the window, and the mouse is captured
 * while dragging.
 */
using System.Windows.Input;
using System.Windows;

namespace Linterna
{
    public class ManipulationManager
    {
        private ShapeManager shapeManager;
        private Window window;
        private Point lastMousePosition;
        /// <summary>
        /// True between the press that starts a drag and the matching release.
        /// </summary>
        private bool isManipulating = false;

        public ManipulationManager(ShapeManager shapeManager, Window window)
        {
            this.shapeManager = shapeManager;
            this.window = window;
        }

        public void Capa_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A second press during a drag is ignored, so lastMousePosition is not reset mid-drag.
            if (e.LeftButton == MouseButtonState.Pressed && !isManipulating)
            {
                isManipulating = true;
                // Capture keeps move and up events coming to the window even when the pointer
                // leaves the shape.
                window.CaptureMouse();
                lastMousePosition = e.GetPosition(window);
                e.Handled = true;
            }
        }

        public void Capa_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isManipulating)
            {
                isManipulating = false;
                window.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        public void Capa_MouseMove(object sender, MouseEventArgs e)
        {
            if (isManipulating)
            {
                var currentMousePosition = e.GetPosition(window);
                // Example: last (100,100) and current (110,95) give a delta of (10,-5).
                var delta = new Vector(currentMousePosition.X - lastMousePosition.X, currentMousePosition.Y - lastMousePosition.Y);

                shapeManager.UpdateShapePosition(delta);

                // Updated even when ShapeManager rejects the move as out of bounds, so the
                // rejected distance is dropped rather than applied later.
                lastMousePosition = currentMousePosition;
                e.Handled = true;
            }
        }

        public void Capa_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Makes manipulation deltas relative to the window, matching the coordinates used for
            // mouse drags.
            e.ManipulationContainer = this.window;
            e.Mode = ManipulationModes.All;
        }

        public void Capa_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            shapeManager.UpdateShapePosition(e.DeltaManipulation.Translation);
            // Only the horizontal scale is used, keeping width and height equal.
            shapeManager.UpdateShapeSize(e.DeltaManipulation.Scale.X);
            e.Handled = true;
        }

        public void Capa_ManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
        {
            // Translation decelerates 100 times faster than expansion, so movement settles well
            // before resizing does.
            e.TranslationBehavior = new InertiaTranslationBehavior
            {
                InitialVelocity = e.InitialVelocities.LinearVelocity,
                DesiredDeceleration = 0.00096
            };

            e.ExpansionBehavior = new InertiaExpansionBehavior
            {
                InitialVelocity = e.InitialVelocities.ExpansionVelocity,
                DesiredDeceleration = 0.0000096
            };
        }
    }
}
