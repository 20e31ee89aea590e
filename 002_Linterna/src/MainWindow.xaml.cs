/*
 * Hosts the overlay: a borderless, transparent window the size of the primary screen that holds
 * the shape layer and the drawing canvas, with keyboard shortcuts and button handlers.
 * Window-level mouse events go to DrawingManager first and reach ManipulationManager only when
 * drawing left them unhandled, so a drag either draws or moves the shape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Linterna
{
    public partial class MainWindow : Window
    {
        private double screenWidth;
        private double screenHeight;
        private ShapeManager shapeManager;
        private ManipulationManager manipulationManager;
        private DrawingManager drawingManager;

        public MainWindow()
        {
            InitializeComponent();

            // Screen size in device-independent units; it sizes the window and sets the bounds the
            // shape must stay within.
            screenWidth = SystemParameters.PrimaryScreenWidth;
            screenHeight = SystemParameters.PrimaryScreenHeight;

            ConfigureWindow();

            // ManipulationManager needs the ShapeManager, so that is built first; the drawing
            // canvas is added to MainGrid before the shape grid, and its Z index of 1000 keeps it
            // on top regardless.
            shapeManager = new ShapeManager(screenWidth, screenHeight);
            manipulationManager = new ManipulationManager(shapeManager, this);
            drawingManager = new DrawingManager(MainGrid);
            MainGrid.Children.Add(shapeManager.GetGrid());

            // Must run after shapeManager exists, since it wires handlers onto its capa rectangle.
            EnableManipulations();
        }

        /// <summary>
        /// Escape exits, Ctrl+E toggles the eraser and Ctrl+L drawing mode; Modifiers is compared
        /// for equality, so the shortcuts fire only when Control is the sole modifier held.
        /// </summary>
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Application.Current.Shutdown();
            }
            else if (e.Key == Key.E && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ToggleEraserMode();
            }
            else if (e.Key == Key.L && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ToggleDrawingMode();
            }
        }

        private void ToggleDrawingMode()
        {
            drawingManager.ToggleDrawingMode(!drawingManager.IsDrawingModeEnabled);
            UpdateLapizButtonVisual();
        }

        private void ToggleEraserMode()
        {
            // Has no effect while drawing mode is off, because DrawingManager ignores the request.
            drawingManager.ToggleEraserMode(!drawingManager.IsEraserModeEnabled);
            UpdateLapizButtonVisual();
        }

        private void UpdateLapizButtonVisual()
        {
            // Shows drawing mode only; eraser state does not change the button.
            LapizButton.Opacity = drawingManager.IsDrawingModeEnabled ? 1.0 : 0.7;
        }

        private void ConfigureWindow()
        {
            Background = Brushes.Transparent;
            Width = screenWidth;
            Height = screenHeight;
            // With Width equal to the screen width these work out to 0, for example (1920 - 1920)
            // / 2, placing the window at the top-left corner.
            Left = (screenWidth - Width) / 2;
            Top = (screenHeight - Height) / 2;
            WindowStyle = WindowStyle.None;
            // WPF requires WindowStyle.None when AllowsTransparency is true.
            AllowsTransparency = true;
            KeyDown += MainWindow_KeyDown;
            // Subscribed with +=, these window handlers see only events that no inner element has
            // already marked handled.
            MouseLeftButtonDown += MainWindow_MouseLeftButtonDown;
            MouseLeftButtonUp += MainWindow_MouseLeftButtonUp;
            MouseMove += MainWindow_MouseMove;
        }

        private void EnableManipulations()
        {
            var capa = shapeManager.GetCapa();
            // Lets the capa raise touch manipulation events, which drive dragging, pinching and
            // inertia below.
            capa.IsManipulationEnabled = true;
            // Mouse down goes through the local wrapper, so a press on the capa starts no drag
            // while drawing mode is on.
            capa.MouseLeftButtonDown += Capa_MouseLeftButtonDown;
            capa.MouseLeftButtonUp += manipulationManager.Capa_MouseLeftButtonUp;
            capa.MouseMove += manipulationManager.Capa_MouseMove;
            capa.ManipulationStarting += manipulationManager.Capa_ManipulationStarting;
            capa.ManipulationDelta += manipulationManager.Capa_ManipulationDelta;
            capa.ManipulationInertiaStarting += manipulationManager.Capa_ManipulationInertiaStarting;
        }

        private void CambiarACuadrado_Click(object sender, RoutedEventArgs e)
        {
            // false selects the square, true the circle.
            shapeManager.ChangeShape(false);
        }

        private void CambiarACirculo_Click(object sender, RoutedEventArgs e)
        {
            shapeManager.ChangeShape(true);
        }

        private void ToggleDrawingMode_Click(object sender, RoutedEventArgs e)
        {
            ToggleDrawingMode();
        }

        private void CerrarAplicacion_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void MainWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            drawingManager.HandleMouseLeftButtonDown(sender, e);
            // DrawingManager sets Handled only in drawing mode, so outside it the press falls
            // through to shape dragging.
            if (!e.Handled)
            {
                Capa_MouseLeftButtonDown(sender, e);
            }
        }

        private void MainWindow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            drawingManager.HandleMouseLeftButtonUp(sender, e);
            if (!e.Handled)
            {
                manipulationManager.Capa_MouseLeftButtonUp(sender, e);
            }
        }

        private void MainWindow_MouseMove(object sender, MouseEventArgs e)
        {
            drawingManager.HandleMouseMove(sender, e);
            if (!e.Handled)
            {
                manipulationManager.Capa_MouseMove(sender, e);
            }
        }


        private void Capa_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!drawingManager.IsDrawingModeEnabled)
            {
                manipulationManager.Capa_MouseLeftButtonDown(sender, e);
            }
        }
    }
}
