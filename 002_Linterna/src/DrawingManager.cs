/*
 * Overlays a transparent canvas on a grid and turns left-button drags into red polylines or, in
 * eraser mode, removes segments of earlier strokes that pass near the pointer. The host forwards
 * its mouse events to the three Handle methods: a press starts a new Path, each move either
 * appends a segment to it or erases, and a release ends the stroke. Each handler marks the event
 * handled only while drawing mode is on, which tells the host not to pass it on to shape
 * manipulation. Eraser mode can be set only while drawing mode is on.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Linterna
{
    public class DrawingManager
    {
        private readonly Canvas drawingCanvas;
        /// <summary>
        /// Previous pointer position on the canvas, set on press and after every move; it becomes
        /// the start point of a stroke's figure.
        /// </summary>
        private Point lastPoint;
        /// <summary>
        /// Geometry of the stroke in progress; Draw writes to it, so StartNewPath must have run
        /// first.
        /// </summary>
        private PathGeometry currentPathGeometry;
        private bool isDrawing = false;
        public bool IsDrawingModeEnabled { get; private set; } = false;
        public bool IsEraserModeEnabled { get; private set; } = false;

        /// <summary>
        /// Holds the same Path objects that are added to the canvas, so Erase can walk them and
        /// remove each from both places.
        /// </summary>
        private List<Path> paths = new List<Path>();

        public DrawingManager(Grid mainGrid)
        {
            // With hit testing off, clicks pass through to the elements below until drawing mode
            // is enabled; the transparent background, unlike a null one, lets the canvas catch
            // clicks once hit testing is on.
            drawingCanvas = new Canvas
            {
                Background = Brushes.Transparent,
                IsHitTestVisible = false
            };
            mainGrid.Children.Add(drawingCanvas);
            Panel.SetZIndex(drawingCanvas, 1000); // Asegura que el canvas de dibujo esté por encima de otros elementos
        }

        public void ToggleDrawingMode(bool enable)
        {
            IsDrawingModeEnabled = enable;
            // Turning hit testing on lets the canvas receive mouse input over its area.
            drawingCanvas.IsHitTestVisible = enable;

            if (!enable)
            {
                // Leaving drawing mode also clears eraser mode, so re-enabling starts with the
                // pen.
                IsEraserModeEnabled = false;
            }
        }

        public void ToggleEraserMode(bool enable)
        {
            // Requests made while drawing mode is off are ignored, and eraser mode stays false.
            if (IsDrawingModeEnabled)
            {
                IsEraserModeEnabled = enable;
            }
        }

        public void ClearDrawing()
        {
            drawingCanvas.Children.Clear();
            paths.Clear();
        }

        public void HandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsDrawingModeEnabled)
            {
                isDrawing = true;
                lastPoint = e.GetPosition(drawingCanvas);
                // In eraser mode this still adds a path, with a transparent stroke and no figures;
                // the next Erase call removes it because it has no figures.
                StartNewPath();
                e.Handled = true;
            }
        }

        public void HandleMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsDrawingModeEnabled)
            {
                isDrawing = false;
                e.Handled = true;
            }
        }

        public void HandleMouseMove(object sender, MouseEventArgs e)
        {
            if (IsDrawingModeEnabled && isDrawing)
            {
                Point currentPoint = e.GetPosition(drawingCanvas);

                if (IsEraserModeEnabled)
                {
                    Erase(currentPoint);
                }
                else
                {
                    Draw(currentPoint);
                }

                // Updated in both modes, so after an erase move lastPoint sits at the pointer even
                // though nothing was drawn.
                lastPoint = currentPoint;
                e.Handled = true;
            }
        }

        private void StartNewPath()
        {
            currentPathGeometry = new PathGeometry();
            // Each stroke is its own Path, so erasing can drop whole strokes independently.
            Path newPath = new Path
            {
                Stroke = IsEraserModeEnabled ? Brushes.Transparent : Brushes.Red,
                StrokeThickness = 2,
                Data = currentPathGeometry
            };
            paths.Add(newPath);
            drawingCanvas.Children.Add(newPath);
        }

        private void Draw(Point currentPoint)
        {
            LineSegment lineSegment = new LineSegment(currentPoint, true);
            // The first move after a press creates the figure, running from the press position to
            // the current point; a press with no move leaves the path with no figures.
            if (currentPathGeometry.Figures.Count == 0)
            {
                PathFigure pathFigure = new PathFigure(lastPoint, new List<PathSegment> { lineSegment }, false);
                currentPathGeometry.Figures.Add(pathFigure);
            }
            else
            {
                // Later moves extend the last figure; Draw never adds a second figure, so a stroke
                // holds at most one.
                currentPathGeometry.Figures[^1].Segments.Add(lineSegment);
            }
        }

        private void Erase(Point currentPoint)
        {
            List<Path> pathsToRemove = new List<Path>();

            foreach (Path path in paths)
            {
                if (path.Data is PathGeometry geometry)
                {
                    List<PathSegment> segmentsToRemove = new List<PathSegment>();

                    foreach (PathFigure figure in geometry.Figures)
                    {
                        // Each segment runs from the end of the one before it, the first from the
                        // figure's start point.
                        Point segmentStart = figure.StartPoint;
                        foreach (PathSegment segment in figure.Segments)
                        {
                            if (segment is LineSegment lineSegment)
                            {
                                // 10 is the erase radius in canvas units, measured to the nearest
                                // point on the segment.
                                if (IsPointNearLine(currentPoint, segmentStart, lineSegment.Point, 10))
                                {
                                    segmentsToRemove.Add(segment);
                                }
                                // Advanced for every line segment, removed or not, so the next
                                // test starts from the correct point.
                                segmentStart = lineSegment.Point;
                            }
                        }

                        foreach (PathSegment segment in segmentsToRemove)
                        {
                            figure.Segments.Remove(segment);
                        }
                    }

                    // Only the first figure is checked, which covers every path built by Draw,
                    // since those have at most one figure.
                    if (geometry.Figures.Count == 0 || geometry.Figures[0].Segments.Count == 0)
                    {
                        pathsToRemove.Add(path);
                    }
                }
            }

            // Removal waits until after the loop because the paths list cannot change while it is
            // being enumerated.
            foreach (Path path in pathsToRemove)
            {
                drawingCanvas.Children.Remove(path);
                paths.Remove(path);
            }
        }

        /// <summary>
        /// Projects the point onto the segment: t is the projection's position along it, 0 at
        /// lineStart and 1 at lineEnd, and the point is near only if the projection lies on the
        /// segment within threshold. Example: segment (0,0) to (10,0) and point (5,3) give t =
        /// 50/100 = 0.5, projection (5,0), distance 3, so true for threshold 10; point (-2,0) gives
        /// t = -0.2 and false, though it is only 2 from lineStart.
        /// </summary>
        private bool IsPointNearLine(Point point, Point lineStart, Point lineEnd, double threshold)
        {
            double length = Point.Subtract(lineEnd, lineStart).Length;
            // A zero-length segment would divide by zero below, so it never counts as near.
            if (length == 0) return false;

            double t = ((point.X - lineStart.X) * (lineEnd.X - lineStart.X) + (point.Y - lineStart.Y) * (lineEnd.Y - lineStart.Y)) / (length * length);
            if (t < 0 || t > 1) return false;

            Point projection = new Point(lineStart.X + t * (lineEnd.X - lineStart.X), lineStart.Y + t * (lineEnd.Y - lineStart.Y));
            return Point.Subtract(point, projection).Length <= threshold;
        }
    }
}
