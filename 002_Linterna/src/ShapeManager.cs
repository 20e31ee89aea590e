/*
 * Draws a turquoise screen-sized fill with a circular or square hole, plus a faint white layer
 * above it that receives input. The hole comes from a CombinedGeometry of the full screen minus
 * the current circle or square, and every change to center, size or shape updates that geometry in
 * place. Moves and resizes are accepted only when the whole hole stays on screen and, for size,
 * within a range tied to the shorter screen side.
 */
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;
using System;
using System.Windows.Controls;

namespace Linterna
{
    public class ShapeManager
    {
        /// <summary>
        /// Both factors scale the shorter screen side; on 1920 by 1080 the hole starts 202.5 wide,
        /// with a minimum of 33.75 and a maximum of 1080.
        /// </summary>
        private const double MIN_SIZE_FACTOR = 1.0 / 32;
        private const double INITIAL_SIZE_FACTOR = 6.0 / 32;

        private readonly EllipseGeometry circulo;
        private readonly RectangleGeometry cuadrado;
        private readonly CombinedGeometry combinedGeometry;
        private readonly Path path;
        private readonly Rectangle capa;
        private readonly Grid grid;
        private readonly double screenWidth;
        private readonly double screenHeight;

        /// <summary>
        /// Center and size, the circle's diameter or the square's side, are shared by both shapes,
        /// so the one not shown is brought up to date when it is switched in.
        /// </summary>
        private Point currentCenter;
        private double currentSize;
        private bool isCircle = true;

        public ShapeManager(double screenWidth, double screenHeight)
        {
            this.screenWidth = screenWidth;
            this.screenHeight = screenHeight;
            currentCenter = new Point(screenWidth / 2, screenHeight / 2);
            currentSize = Math.Min(screenWidth, screenHeight) * INITIAL_SIZE_FACTOR;

            circulo = new EllipseGeometry(currentCenter, currentSize / 2, currentSize / 2);
            cuadrado = new RectangleGeometry(new Rect(currentCenter.X - (currentSize / 2), currentCenter.Y - (currentSize / 2), currentSize, currentSize));

            // Crear un RectangleGeometry que cubra toda el área de la pantalla
            var backgroundGeometry = new RectangleGeometry(new Rect(0, 0, screenWidth, screenHeight));

            // Combinar el rectángulo de toda la pantalla con el círculo/cuadrado
            combinedGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, backgroundGeometry, circulo);

            path = new Path
            {
                Fill = Brushes.Turquoise,
                Data = combinedGeometry,
            };

            // No size is set, so as a Grid child it fills the grid; Z index 100 keeps it above the
            // path, so it, not the path, gets clicks and touches.
            capa = new Rectangle
            {
                Fill = new SolidColorBrush(Color.FromArgb(33, 255, 255, 255))
            };
            Panel.SetZIndex(capa, 100);

            grid = new Grid();
            grid.Children.Add(path);
            grid.Children.Add(capa);
        }

        public void ChangeShape(bool toCircle)
        {
            if (isCircle != toCircle)
            {
                isCircle = toCircle;
                UpdateShapeGeometry();
            }
        }

        public void UpdateShapePosition(Vector translation)
        {
            var newCenter = currentCenter + translation;
            // A move that would push any edge off screen is dropped, not clamped: with size 200
            // and center x 105, a translation of -10 gives a left edge of -5 and is rejected.
            if (IsWithinBounds(newCenter, currentSize / 2))
            {
                currentCenter = newCenter;
                UpdateShapeGeometry();
            }
        }

        public void UpdateShapeSize(double scaleFactor)
        {
            double newSize = currentSize * scaleFactor;
            double minSize = Math.Min(screenWidth, screenHeight) * MIN_SIZE_FACTOR;
            // The maximum equals the shorter side, so it fits only when the center sits exactly
            // mid-screen on that axis.
            double maxSize = Math.Min(screenWidth, screenHeight);

            // A scale that falls outside the range, or that would push an edge off screen, is
            // dropped and the size stays unchanged.
            if (newSize >= minSize && newSize <= maxSize && IsWithinBounds(currentCenter, newSize / 2))
            {
                currentSize = newSize;
                UpdateShapeGeometry();
            }
        }

        public Grid GetGrid() => grid;
        public Rectangle GetCapa() => capa;


        private void UpdateShapeGeometry()
        {
            if (isCircle)
            {
                circulo.Center = currentCenter;
                circulo.RadiusX = circulo.RadiusY = currentSize / 2;
                // Reassigning Geometry2 switches the hole between the two shapes; the geometries
                // are changed in place, so the Path redraws without being rebuilt.
                combinedGeometry.Geometry2 = circulo;
            }
            else
            {
                cuadrado.Rect = new Rect(currentCenter.X - (currentSize / 2), currentCenter.Y - (currentSize / 2), currentSize, currentSize);
                combinedGeometry.Geometry2 = cuadrado;
            }
        }

        /// <summary>
        /// radius is half the side for the square as well, so the check tests the bounding box,
        /// which is the same square for both shapes.
        /// </summary>
        private bool IsWithinBounds(Point center, double radius)
        {
            return center.X - radius >= 0 && center.Y - radius >= 0
                   && center.X + radius <= screenWidth && center.Y + radius <= screenHeight;
        }
    }
}
