/*
 * Runs a full-window ink overlay where pen, mouse or fingers draw on an InkCanvas, with a floating
 * toolbar, a colour palette popup, keyboard shortcuts and undo. The constructor first claims a
 * named system mutex, so a second copy shows a toast and shuts down; otherwise it sets the default
 * ink, hooks StrokesChanged and sizes the toolbar. InkCanvas_StrokesChanged pushes every addition
 * or removal in the canvas's stroke collection onto strokeHistory, and UndoLastAction replays that
 * stack backwards while isUndoing stops it being re-recorded. Touch handlers build their own
 * per-finger strokes in touchStrokes, and a large contact patch switches the canvas to erasing
 * until the next release.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Lapiz2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Raised only while UndoLastAction edits the stroke collection, so
        /// InkCanvas_StrokesChanged ignores those edits instead of pushing them back onto the
        /// history.
        /// </summary>
        private bool isUndoing = false;
        private bool isHighlighterMode = false;
        private bool isPencilMode = false;
        private bool isStraightLineMode = false;
        private const string MutexName = "dalravik-lapiz";
        /// <summary>
        /// Static, so the mutex object, created already owned, stays referenced for the life of the
        /// process and the named mutex stays held.
        /// </summary>
        private static Mutex mutex;

        /// <summary>
        /// Holds one in-progress stroke per finger, keyed by touch device from TouchDown until
        /// TouchUp, so several fingers can draw at once without mixing points.
        /// </summary>
        private Dictionary<TouchDevice, Stroke> touchStrokes = new Dictionary<TouchDevice, Stroke>();
        /// <summary>
        /// Undo history, newest first. Ink edits and touch strokes are both recorded by
        /// InkCanvas_StrokesChanged.
        /// </summary>
        private Stack<StrokeAction> strokeHistory = new Stack<StrokeAction>();

        //valores por defecto
        double grosorLapiz = 3;
        public MainWindow()
        {
            // When another instance already holds the mutex, the app shuts down and returns before
            // InitializeComponent, so no controls are built.
            if (!EstaenMutex())
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }

            // Must run first because TintaPorDefecto and InitializeToolbar use inkCanvas,
            // ColorWrapPanel and ColorPopup, which the markup creates.
            InitializeComponent();
            TintaPorDefecto();
            InitializeToolbar();
        }

        private void InitializeToolbar()
        {
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            double rectangleSize;

            // Button size steps with the primary screen height: above 1440 gives 48, 800 through
            // 1440 gives 32, and below 800 gives 24. A 1080-high screen gets 32, so the toolbar
            // grid is 32 wide and 160 tall, five button heights.
            if (screenHeight > 1440)
                rectangleSize = 48;
            else if (screenHeight <= 1440 && screenHeight >= 800)
                rectangleSize = 32;
            else
                rectangleSize = 24;

            double toolbarHeight = rectangleSize * 5;

            // FindName returns null when an element is absent, so each pattern check skips a
            // missing control instead of throwing.
            if (FindName("ToolbarGrid") is Grid toolbarGrid)
            {
                toolbarGrid.Width = rectangleSize;
                toolbarGrid.Height = toolbarHeight;
            }

            if (FindName("Boton1") is Button boton1)
            {
                boton1.Width = rectangleSize;
                boton1.Height = rectangleSize;
            }
            if (FindName("Boton2") is Button boton2)
            {
                boton2.Width = rectangleSize;
                boton2.Height = rectangleSize;
            }
            if (FindName("Boton3") is Button boton3)
            {
                boton3.Width = rectangleSize;
                boton3.Height = rectangleSize;
            }
            if (FindName("Boton4") is Button boton4)
            {
                boton4.Width = rectangleSize;
                boton4.Height = rectangleSize;
            }

            List<Color> colors = new List<Color>
            {
            Color.FromRgb(0x00, 0x00, 0x00),
            Color.FromRgb(0xFF, 0xFF, 0xFF),
            Color.FromRgb(0xD1, 0xD3, 0xD4),
            Color.FromRgb(0x80, 0x82, 0x85),
            Color.FromRgb(0x58, 0x59, 0x5B),
            Color.FromRgb(0xB3, 0x15, 0x64),
            Color.FromRgb(0xFF, 0x55, 0x00),
            Color.FromRgb(0xFF, 0xAA, 0x00),
            Color.FromRgb(0xFF, 0xCE, 0x00),
            Color.FromRgb(0xFF, 0xE6, 0x00),
            Color.FromRgb(0xFF, 0xE6, 0x00),
            Color.FromRgb(0x26, 0xE6, 0x00),
            Color.FromRgb(0x00, 0xAA, 0xCC),
            Color.FromRgb(0x00, 0x4D, 0xE6),
            Color.FromRgb(0x3D, 0x00, 0xB8),
            Color.FromRgb(0xFF, 0x80, 0xFF),
            Color.FromRgb(0xFF, 0xC6, 0x80),
            Color.FromRgb(0xFF, 0xFF, 0x80),
            Color.FromRgb(0x80, 0xD6, 0xFF),
            Color.FromRgb(0xBC, 0xB3, 0xFF)
            };

            foreach (var color in colors)
            {
                // Each swatch is 0.8 of the button size, plus a 0.1 margin on both sides, so it
                // takes exactly rectangleSize. At size 32 that is a 25.6 circle with 3.2 margins.
                // The colour is kept in Tag so the click handler can read it back.
                var ellipse = new Ellipse
                {
                    Width = rectangleSize * 0.8,
                    Height = rectangleSize * 0.8,
                    Fill = new SolidColorBrush(color),
                    Margin = new Thickness(rectangleSize * 0.1),
                    Tag = color
                };
                ellipse.MouseLeftButtonDown += Ellipse_MouseLeftButtonDown;
                ColorWrapPanel.Children.Add(ellipse);
            }

            // A popup five button sizes wide matches five swatches per row. The 20 colours fill
            // four rows, within the eight rows of height.
            ColorPopup.Width = 5 * rectangleSize;
            ColorPopup.Height = 8 * rectangleSize;
        }
        /// <summary>
        /// Applies a random light colour to the current ink and, if a button was right-clicked
        /// earlier, to that button too. The colour goes into the button's Tag as a string so
        /// ColorButton_Click can parse it later. The button's swatch is the first child Rectangle
        /// of the Grid inside its VisualBrush background.
        /// </summary>
        private void SelectRandomColor()
        {
            Color randomColor = GenerarColorAleatorio();
            inkCanvas.DefaultDrawingAttributes.Color = randomColor;

            if (lastRightClickedButton != null)
            {
                lastRightClickedButton.Tag = randomColor.ToString();
                if (lastRightClickedButton.Background is VisualBrush visualBrush)
                {
                    if (visualBrush.Visual is Grid buttonGrid && buttonGrid.Children.Count > 0)
                    {
                        if (buttonGrid.Children[0] is Rectangle rect)
                        {
                            rect.Fill = new SolidColorBrush(randomColor);
                        }
                    }
                }
            }
        }




        /// <summary>
        /// The button whose palette was opened last; palette and random colour picks are written
        /// back to it. It stays null until the first right-click, and until then palette clicks
        /// only close the popup.
        /// </summary>
        private Button lastRightClickedButton;
        /// <summary>
        /// Opens the palette to the right of the pressed button.
        /// </summary>
        private void Button_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Button button)
            {
                lastRightClickedButton = button;
                ColorPopup.PlacementTarget = button;
                ColorPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                ColorPopup.HorizontalOffset = 0;
                ColorPopup.VerticalOffset = 0;
                ColorPopup.IsOpen = true;
            }
        }

        private void ThicknessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Thickness is also stored in grosorLapiz because highlighter mode overwrites the
            // default attributes with 15. Touch strokes and SelectPencilTool read grosorLapiz to
            // restore the slider width.
            inkCanvas.DefaultDrawingAttributes.Width = e.NewValue;
            inkCanvas.DefaultDrawingAttributes.Height = e.NewValue;
            grosorLapiz = e.NewValue;
            SampleStrokePath.StrokeThickness = e.NewValue;
        }

        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (lastRightClickedButton != null)
            {
                if (sender is Ellipse ellipse && ellipse.Tag is Color selectedColor)
                {
                    lastRightClickedButton.Tag = selectedColor.ToString();
                    if (lastRightClickedButton.Background is VisualBrush visualBrush)
                    {

                        if (visualBrush.Visual is Grid buttonGrid && buttonGrid.Children.Count > 0)
                        {
                            if (buttonGrid.Children[0] is Rectangle rect)
                            {
                                rect.Fill = new SolidColorBrush(selectedColor);
                            }
                        }
                    }
                    inkCanvas.DefaultDrawingAttributes.Color = selectedColor;
                }
            }

            // The popup closes in every case, including clicks made before any button was
            // right-clicked.
            ColorPopup.IsOpen = false;
        }

        private bool EstaenMutex()
        {
            // Asking for initial ownership means the first instance holds the named mutex.
            // createdNew is false when the mutex already exists, meaning another instance is
            // running; this one then shows a two-second toast and returns false.
            mutex = new Mutex(true, MutexName, out bool createdNew);
            if (!createdNew)
            {
                ToastNotification toast = new("el lápiz ya esta abierto.");
                toast.ShowNotification(2000);
                return false;
            }
            return true;
        }
        private void TintaPorDefecto()
        {
            // Ink starts yellow at the current grosorLapiz, and FitToCurve smooths strokes into
            // curves.
            inkCanvas.DefaultDrawingAttributes = new DrawingAttributes
            {
                Color = Colors.Yellow,
                Width = grosorLapiz,
                Height = grosorLapiz,
                FitToCurve = true
            };
            // The handler is attached to this StrokeCollection instance, so history follows only
            // this collection. A new collection assigned to inkCanvas.Strokes would not be
            // recorded.
            inkCanvas.Strokes.StrokesChanged += InkCanvas_StrokesChanged;
        }

        /// <summary>
        /// Changes only size and the highlighter flag and leaves colour alone, so the ink keeps the
        /// palette colour when switching between pencil and highlighter.
        /// </summary>
        private void ConfigurarAtributosLapiz(double grosor, bool esResaltador)
        {
            inkCanvas.DefaultDrawingAttributes.Width = grosor;
            inkCanvas.DefaultDrawingAttributes.Height = grosor;
            inkCanvas.DefaultDrawingAttributes.IsHighlighter = esResaltador;
        }

        private void InkCanvas_StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            if (isUndoing) return;

            // Removed entries are pushed before added ones, so added strokes sit on top and are
            // undone first. When one change both removes and adds, such as point erasing splitting
            // a stroke into two pieces, three entries are pushed. Three undos then remove both
            // pieces and restore the original.
            foreach (var stroke in e.Removed)
            {
                strokeHistory.Push(new StrokeAction(StrokeAction.ActionType.Remove, stroke));
            }

            foreach (var stroke in e.Added)
            {
                strokeHistory.Push(new StrokeAction(StrokeAction.ActionType.Add, stroke));
            }
        }

        #region "Touch INk Canvas" 

        private Color GenerarColorAleatorio()
        {
            var random = new Random();
            // Each channel is drawn from 128 to 255, since Next excludes its upper bound, so every
            // random colour sits in the light half of each channel.
            return Color.FromRgb(
                (byte)random.Next(128, 256),
                (byte)random.Next(128, 256),
                (byte)random.Next(128, 256));
        }

        private void inkCanvas_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            InkCanvas inkCanvas = sender as InkCanvas;
            // Capturing the device keeps its moves and release routed here even after the finger
            // leaves the canvas.
            e.TouchDevice.Capture(inkCanvas);
            var stylusPoint = ConvierteaStylusPoint(e, inkCanvas);
            // Reapplies grosorLapiz and clears the highlighter flag on the defaults before they
            // are cloned for this stroke.
            ConfigurarAtributosLapiz(grosorLapiz, false);

            var stylusPointCollection = new StylusPointCollection();
            stylusPointCollection.Add(stylusPoint);

            var stroke = new Stroke(stylusPointCollection);
            // Cloning gives each touch stroke its own attributes, so the random colour set next
            // changes neither the default ink colour nor other strokes.
            stroke.DrawingAttributes = inkCanvas.DefaultDrawingAttributes.Clone();
            stroke.DrawingAttributes.Color = GenerarColorAleatorio();
            // The stroke is added while it has one point, so StrokesChanged records its Add now,
            // and later points grow the same object. One undo removes the whole finger stroke.
            inkCanvas.Strokes.Add(stroke);
            touchStrokes[e.TouchDevice] = stroke;
            var touchSize = e.TouchDevice.GetTouchPoint(inkCanvas).Size;
            // A contact area above 1000 square units switches to erasing until the next release. A
            // 40 by 30 contact (1200) is wider than tall, so it erases by point; 30 by 40 erases
            // whole strokes; 20 by 40 (800) keeps inking. The one-point stroke added above stays
            // in every case.
            if (touchSize.Width * touchSize.Height > 1000)
            {
                if (touchSize.Width >= touchSize.Height)
                {
                    inkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                }
                else
                {
                    inkCanvas.EditingMode = InkCanvasEditingMode.EraseByStroke;
                }
            }

            e.Handled = true;
        }
        private void inkCanvas_TouchMove(object sender, System.Windows.Input.TouchEventArgs e)
        {
            InkCanvas inkCanvas = sender as InkCanvas;

            // Moves from a device with no entry, such as one that touched down while the handlers
            // were detached, are ignored.
            if (touchStrokes.TryGetValue(e.TouchDevice, out var stroke))
            {
                var stylusPoint = ConvierteaStylusPoint(e, inkCanvas);
                stroke.StylusPoints.Add(stylusPoint);
            }

            e.Handled = true;
        }
        private void inkCanvas_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Releasing capture and dropping the entry ends this finger's stroke. CanvasUp then
            // returns the canvas from any eraser mode a large contact set.
            e.TouchDevice.Capture(null);
            touchStrokes.Remove(e.TouchDevice);

            CanvasUp();

            e.Handled = true;
        }

        /// <summary>
        /// Shared by touch-up and mouse-up, so any erase mode, including the one from Ctrl+E, lasts
        /// only until the next release.
        /// </summary>
        void CanvasUp()
        {
            inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
        }

        private void inkCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CanvasUp();
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// Position is taken relative to the canvas so points line up with its stroke coordinates;
        /// pressure is left at the StylusPoint default.
        /// </summary>
        private StylusPoint ConvierteaStylusPoint(System.Windows.Input.TouchEventArgs e, InkCanvas inkCanvas)
        {
            var touchPoint = e.GetTouchPoint(inkCanvas);
            return new StylusPoint(touchPoint.Position.X, touchPoint.Position.Y);
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes the window before any other key check. Modifiers must equal Control
            // exactly, so Ctrl+Shift+Z or Ctrl+Alt+E do nothing.
            if (e.Key == Key.Escape)
            {
                Close();
                return;
            }
            if (e.Key == Key.E && Keyboard.Modifiers == ModifierKeys.Control)
            {
                EnableEraserMode();
            }
            if (e.Key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control)
            {
                UndoLastAction();
            }
            if (e.Key == Key.H && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ToggleHighlighterMode();
            }
            if (e.Key == Key.J && Keyboard.Modifiers == ModifierKeys.Control)
            {
                SelectRandomColor();
            }
            if (e.Key == Key.N && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ClearAllStrokes();
            }
            if (e.Key == Key.L && Keyboard.Modifiers == ModifierKeys.Control)
            {
                SelectPencilTool();
            }
        }
        private void ToggleTransparencyButton_Click(object sender, RoutedEventArgs e)
        {
            // The layer switches between opacity 0.01 and 0, and Boton5's icon is swapped to
            // match. Any value other than exactly 0.01 takes the second branch and becomes 0.01.
            // SelectPencilTool and ColorButton_Click also set 0.01, so the next click after them
            // sets 0.
            if (semiTransparentLayer.Opacity == 0.01)
            {
                semiTransparentLayer.Opacity = 0;
                (Boton5.Content as System.Windows.Controls.Image).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("CursorActivo.png", UriKind.Relative));
            }
            else
            {
                semiTransparentLayer.Opacity = 0.01;
                (Boton5.Content as System.Windows.Controls.Image).Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Cursor.png", UriKind.Relative));
            }
        }

        private void EnableEraserMode()
        {
            // A 20 by 20 elliptical eraser; EraseByStroke deletes every stroke it touches rather
            // than cutting them.
            var eraserShape = new EllipseStylusShape(20, 20);
            inkCanvas.EraserShape = eraserShape;
            inkCanvas.EditingMode = InkCanvasEditingMode.EraseByStroke;
        }

        private void UndoLastAction()
        {
            // An empty stack does nothing. Otherwise one entry is popped and reversed: an Add is
            // removed, and a Remove is put back. isUndoing spans the edit so StrokesChanged does
            // not push the reversal as a new action, which would make the next undo redo it.
            if (strokeHistory.Count > 0)
            {
                isUndoing = true;
                var action = strokeHistory.Pop();

                if (action.Type == StrokeAction.ActionType.Add)
                {
                    inkCanvas.Strokes.Remove(action.Stroke);
                }
                else if (action.Type == StrokeAction.ActionType.Remove)
                {
                    inkCanvas.Strokes.Add(action.Stroke);
                }

                isUndoing = false;
            }
        }

        private void ToggleStraightLineMode()
        {
            isStraightLineMode = !isStraightLineMode;
        }

        #region "MultiTOuch"
        /// <summary>
        /// Starts true, so the first SetMultiTouchMode(true) does nothing. The flag makes each
        /// transition attach or detach the three touch handlers once, never twice.
        /// </summary>
        private bool isMultiTouchModeActive = true;
        private void SetMultiTouchMode(bool isActive)
        {
            if (isActive && !isMultiTouchModeActive)
            {
                inkCanvas.TouchDown += inkCanvas_TouchDown;
                inkCanvas.TouchMove += inkCanvas_TouchMove;
                inkCanvas.TouchUp += inkCanvas_TouchUp;
                isMultiTouchModeActive = true;
            }
            else if (!isActive && isMultiTouchModeActive)
            {
                inkCanvas.TouchDown -= inkCanvas_TouchDown;
                inkCanvas.TouchMove -= inkCanvas_TouchMove;
                inkCanvas.TouchUp -= inkCanvas_TouchUp;
                isMultiTouchModeActive = false;
            }
        }
        #endregion

        private void ToggleHighlighterMode()
        {
            // Detaches the touch handlers, so touch no longer makes random-colour strokes or
            // erases by contact size, then sets a 15-wide highlighter on the default ink.
            // grosorLapiz is untouched, so SelectPencilTool can return to the slider width.
            SetMultiTouchMode(false);
            ConfigurarAtributosLapiz(15, true);
            inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
            isHighlighterMode = true;
        }
        private void SelectPencilTool()
        {
            // Reverses the highlighter: touch handlers back, slider width restored, highlighter
            // flag off, and the overlay layer set to 0.01.
            SetMultiTouchMode(true);
            inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
            ConfigurarAtributosLapiz(grosorLapiz, false);
            semiTransparentLayer.Opacity = 0.01;
        }
        private void ClearAllStrokes()
        {
            // Clear raises StrokesChanged, which pushes a Remove for every stroke. Clearing the
            // history afterwards discards those entries and all older ones, so a clear cannot be
            // undone.
            inkCanvas.Strokes.Clear();
            strokeHistory.Clear();
        }

        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.Tag is not null)
            {
                string colorTag = button.Tag.ToString();
                if (!string.IsNullOrEmpty(colorTag))
                {
                    // Tag must hold text that ColorConverter accepts, such as the hex string
                    // Color.ToString writes for palette and random picks. Text it cannot parse
                    // makes ConvertFromString throw.
                    Color color = (Color)ColorConverter.ConvertFromString(colorTag);
                    inkCanvas.DefaultDrawingAttributes.Color = color;
                    if (button.Background is VisualBrush visualBrush)
                    {
                        if (visualBrush.Visual is Grid buttonGrid && buttonGrid.Children.Count > 0)
                        {
                            if (buttonGrid.Children[0] is Rectangle rect)
                            {
                                rect.Fill = new SolidColorBrush(color);
                            }
                        }
                    }
                }
            }

            // Even a button with no colour tag returns the canvas to ink and sets the layer to
            // 0.01.
            inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
            semiTransparentLayer.Opacity = 0.01;
        }


        /// <summary>
        /// One undo entry: whether a stroke was added or removed, plus the stroke object itself, so
        /// the same instance can be removed or reinserted.
        /// </summary>
        public class StrokeAction
        {
            public enum ActionType { Add, Remove }
            public ActionType Type { get; }
            public Stroke Stroke { get; }

            public StrokeAction(ActionType type, Stroke stroke)
            {
                Type = type;
                Stroke = stroke;
            }
        }

        private void DragThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Each drag delta is added to the toolbar's translate transform, so the offsets
            // accumulate over the whole drag.
            ToolbarTransform.X += e.HorizontalChange;
            ToolbarTransform.Y += e.VerticalChange;
        }
    }
}
