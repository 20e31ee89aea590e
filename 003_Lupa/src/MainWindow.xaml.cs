using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Lupa
{
    /// <summary>
    /// Main window for the Lupa application, serving as a magnifier tool that captures and displays a zoomed view of the screen.
    /// Handles direct user manipulation of the magnifier lens via touch, mouse, or keyboard interactions.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Determines if the magnifier shape is circular or square.
        /// </summary>
        public bool EsCircular { get; private set; } = true;

        /// <summary>
        /// Determines if the window is currently transparent.
        /// </summary>
        public bool IsTransparent { get; private set; } = true;

        private readonly MagnifierService _magnifierService;
        private readonly InputHandler _inputHandler;
        /// <summary>
        /// Read once at construction; the service expects physical pixels, so every lens coordinate
        /// is multiplied by these.
        /// </summary>
        private double _dpiScaleX;
        private double _dpiScaleY;

        /// <summary>
        /// Initializes the main window, sets up the magnifier, and registers event handlers.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            var dpi = VisualTreeHelper.GetDpi(this);
            _dpiScaleX = dpi.DpiScaleX;
            _dpiScaleY = dpi.DpiScaleY;
            _magnifierService = new MagnifierService();
            _inputHandler = new InputHandler(this);
            SetWindowParameters();
            InitializeMagnifier();
            RegisterEventHandlers();
        }

        /// <summary>
        /// Configures the main window's initial position, size and background color.
        /// Sets the full-screen size and an initial background for transparency.
        /// </summary>
        private void SetWindowParameters()
        {
            Left = 0;
            Top = 0;
            Width = SystemParameters.PrimaryScreenWidth;
            Height = SystemParameters.PrimaryScreenHeight;
            // IsTransparent starts true, so the low alpha here matches it.
            CambiarTransparencia(Config.UI.TransparencyLow); // Initial background for transparency
        }

        /// <summary>
        /// Initializes the magnifier shape, size, position, and visual properties.
        /// Creates the magnifier as a circle centered on the screen and takes a first capture.
        /// It can be changed to a square later.
        /// </summary>
        private void InitializeMagnifier()
        {
            // Set magnifier size, position, border, shadow, and initial capture.
            double maxSize = Math.Min(Width, Height) * Config.Magnifier.MaxSizeRatio;
            // The min-size rule is not applied here, so on a very small screen the first lens can
            // be below Config.Magnifier.MinSize.
            double size = Math.Min(Height * Config.Magnifier.InitialSizeRatio, maxSize);
            magnifier.Width = size;
            magnifier.Height = size;
            Canvas.SetLeft(magnifier, (Width / 2) - (size / 2));
            Canvas.SetTop(magnifier, (Height / 2) - (size / 2));
            magnifier.Stroke = new SolidColorBrush(Config.Magnifier.BorderColor);
            magnifier.StrokeThickness = Config.Magnifier.BorderThickness;
            magnifier.ClipToBounds = true;
            // Position and size must be set before this call, since it recentres from the current
            // corner and size.
            ActualizarFormaMagnificador();

            // Relies on the DropShadowEffect declared in the XAML; the cast fails if that effect
            // is removed or replaced.
            var shadow = (DropShadowEffect)magnifier.Effect;
            shadow.Color = Config.Magnifier.BorderColor;
            shadow.Opacity = Config.Magnifier.ShadowOpacity;
            shadow.ShadowDepth = Config.Magnifier.ShadowDepth;
            shadow.BlurRadius = Config.Magnifier.ShadowBlurRadius;

            // The capture is taken once here; the lens keeps showing this snapshot, so later
            // screen changes do not appear in it.
            if (_magnifierService.CaptureScreen() != null)
                UpdateMagnifier(ObtenerCentroMagnificador());
            else
                MessageBox.Show("No se pudo capturar la pantalla. La lupa podría no funcionar correctamente.");
        }

        /// <summary>
        /// Resizes the magnifier to the specified dimensions while maintaining its center position.
        /// </summary>
        /// <param name="width">The target width of the magnifier.</param>
        /// <param name="height">The target height of the magnifier.</param>
        /// <param name="center">The center point around which the magnifier should be resized.</param>
        public void ResizeMagnifier(double width, double height, Point center)
        {
            // Calcula el tamaño máximo permitido (75% de la pantalla).
            double maxSize = Math.Min(Width, Height) * Config.Magnifier.MaxSizeRatio;
            // Asegura un tamaño mínimo.
            double minSize = Math.Max(Config.Magnifier.MinSize, Config.Magnifier.BorderThickness * 2);

            if (EsCircular)
                // Forma circular: usa el mayor de los dos valores pero limitado al tamaño máximo y mínimo.
                width = height = Math.Min(Math.Max(Math.Max(width, height), minSize), maxSize);
            else
            {
                // Forma rectangular: limita individualmente al tamaño máximo y mínimo.
                width = Math.Min(Math.Max(width, minSize), maxSize);
                height = Math.Min(Math.Max(height, minSize), maxSize);
            }

            // Mantiene el centro previo del magnificador al cambiar su tamaño.
            double cornerX = Math.Max(0, Math.Min((center.X - width / 2), Width - width));
            double cornerY = Math.Max(0, Math.Min((center.Y - height / 2), Height - height));

            magnifier.Width = width;
            magnifier.Height = height;
            Canvas.SetLeft(magnifier, cornerX);
            Canvas.SetTop(magnifier, cornerY);
            ActualizarFormaMagnificador();
        }

        /// <summary>
        /// Moves the magnifier to a new position on the screen.
        /// Ensures the magnifier stays within screen boundaries and updates its content based on the new position.
        /// </summary>
        /// <param name="x">The target x-coordinate for the magnifier's top-left corner.</param>
        /// <param name="y">The target y-coordinate for the magnifier's top-left corner.</param>
        public void MoveMagnifier(double x, double y)
        {
            // The upper limit is applied first and 0 last, so if the lens were wider than the
            // window the left edge wins.
            x = Math.Max(0, Math.Min(x, Width - magnifier.Width));
            y = Math.Max(0, Math.Min(y, Height - magnifier.Height));
            Canvas.SetLeft(magnifier, x);
            Canvas.SetTop(magnifier, y);
            UpdateMagnifier(new Point(x + magnifier.Width / 2, y + magnifier.Height / 2));
        }

        private void UpdateMagnifier(Point center)
        {
            // Centre and size go to the service in physical pixels, matching the capture.
            var imageBrush = _magnifierService.UpdateMagnifier(center.X * _dpiScaleX, center.Y * _dpiScaleY, magnifier.Width * _dpiScaleX, magnifier.Height * _dpiScaleY, EsCircular);
            if (imageBrush != null)
                magnifier.Fill = imageBrush;
        }

        /// <summary>
        /// Modifies settings to change the background color, affecting transparency.
        /// </summary>
        /// <param name="nuevoColor">New color to be used for the background.</param>
        public void CambiarColorFondo(Color nuevoColor)
        {
            // Modifica el color de fondo y llama a CambiarTransparencia para modificar la transparencia.
            Config.UI.BackgroundColor = nuevoColor;
            // Reapplies the current alpha so the new colour keeps the present transparency state.
            CambiarTransparencia(IsTransparent ? Config.UI.TransparencyLow : Config.UI.TransparencyHigh);
        }

        /// <summary>
        /// Changes the background transparency of the window to the specified alpha level.
        /// </summary>
        /// <param name="transparencia">The alpha value (0-1) for background transparency, where 0 is fully transparent and 1 is fully opaque.</param>
        private void CambiarTransparencia(double transparencia)
        {
            // Aplica el color de fondo con la transparencia proporcionada.
            Color color = Config.UI.BackgroundColor; // Color sólido de referencia.
            // Alpha is 255 x level truncated: 0.05 gives 12, 0.95 gives 242. A level above 1 would
            // overflow the byte.
            this.Background = new SolidColorBrush(Color.FromArgb((byte)(255 * transparencia), color.R, color.G, color.B));
        }

        /// <summary>
        /// Toggles the background transparency between transparent and opaque.
        /// </summary>
        public void ToggleTransparency()
        {
            IsTransparent = !IsTransparent;
            CambiarTransparencia(IsTransparent ? Config.UI.TransparencyLow : Config.UI.TransparencyHigh);
        }

        /// <summary>
        /// Adjusts the zoom level of the magnifier while keeping its center fixed.
        /// </summary>
        /// <param name="delta">The amount to adjust the zoom level by (positive for zoom in, negative for zoom out).</param>
        /// <param name="center">The center point around which the zoom should occur.</param>
        public void AdjustZoom(double delta, Point center)
        {
            _magnifierService.AdjustZoom(delta);
            UpdateMagnifier(center);
        }

        /// <summary>
        /// Modifies the drawing geometry of the magnifier based on the chosen shape and keeps it centered.
        /// </summary>
        private void ActualizarFormaMagnificador()
        {
            // The centre is read before the size changes so the new shape can be put back on the
            // same point.
            Point center = ObtenerCentroMagnificador(); // Center of the actual magnifier (top-left corner + width/height).
            double offset = 2; // Inset of the geometry inside the magnifier bounds.

            if (EsCircular)
            {
                // The diameter is the smaller side, so switching square to circle shrinks a
                // rectangle to its shorter side.
                double diametro = Math.Min(magnifier.Width, magnifier.Height);
                magnifier.Width = magnifier.Height = diametro;

                // Update the circular geometry.
                // Geometry coordinates are local to the Path, so the centre is half the diameter;
                // the offset pulls the edge 1 pixel inside.
                magnifier.Data = new EllipseGeometry(new Point(diametro / 2, diametro / 2), (diametro-offset) / 2, (diametro - offset) / 2);
            }
            else
            {
                // Update the rectangle geometry.
                magnifier.Data = new RectangleGeometry(new Rect(offset / 2, offset / 2, magnifier.Width - offset, magnifier.Height - offset));
            }

            // Clearing the clip lets the stroke show; the shape edge is drawn by the geometry
            // itself.
            magnifier.Clip = null;
            Canvas.SetLeft(magnifier, center.X - magnifier.Width / 2);
            Canvas.SetTop(magnifier, center.Y - magnifier.Height / 2);
            UpdateMagnifier(center);
        }

        /// <summary>
        /// Registers event handlers for the canvas to handle touch manipulation events.
        /// Delegates input handling to the InputHandler class for processing keyboard, mouse, and touch interactions.
        /// </summary>
        private void RegisterEventHandlers()
        {
            this.KeyDown += (s, e) => _inputHandler.HandleKeyDown(e);
            magnifier.MouseDown += (s, e) => _inputHandler.HandleMouseDown();
            magnifier.MouseMove += (s, e) => _inputHandler.HandleMouseMove(e);
            magnifier.MouseUp += (s, e) => _inputHandler.HandleMouseUp();
            // The canvas is manipulation-enabled, so touch deltas come from the canvas while
            // inertia settings are taken at window level as the event bubbles.
            canvas.ManipulationDelta += (s, e) => _inputHandler.HandleManipulationDelta(e);
            this.ManipulationInertiaStarting += (s, e) => _inputHandler.HandleManipulationInertiaStarting(e);
            // Enter and leave are counted on the whole window, so touches over the lens and over
            // the background are both counted.
            this.TouchLeave += (s, e) => _inputHandler.HandleTouchLeave();
            this.TouchEnter += (s, e) => _inputHandler.IncrementActiveTouches();
        }

        /// <summary>
        /// Closes the magnifier window.
        /// </summary>
        public void CerrarLupa()
        {
            this.Close();
        }

        /// <summary>
        /// Toggles the magnifier between circular and rectangular shapes.
        /// </summary>
        public void CambiarForma()
        {
            EsCircular = !EsCircular;
            ActualizarFormaMagnificador();
        }

        /// <summary>
        /// Calculates the center point of the magnifier based on its current position and size.
        /// </summary>
        /// <returns>A *Point* representing the magnifier's center.</returns>
        private Point ObtenerCentroMagnificador()
        {
            return new Point(
                Canvas.GetLeft(magnifier) + magnifier.Width / 2,
                Canvas.GetTop(magnifier) + magnifier.Height / 2
            );
        }
    }
}
