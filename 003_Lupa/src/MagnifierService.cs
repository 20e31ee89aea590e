using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Lupa
{
    /// <summary>
    /// Provides services for capturing and processing screen content for the magnifier.
    /// Handles screen capture and generation of zoomed image content.
    /// </summary>
    public class MagnifierService
    {
        /// <summary>
        /// The last successful capture; it is only replaced by a later capture and stays a frozen
        /// bitmap that any thread can read.
        /// </summary>
        private BitmapSource? _captura = null;

        public bool IsCapturadaValid => _captura != null;

        private double _zoomLevel = Config.Zoom.InitialLevel;

        /// <summary>
        /// Captures the current screen content as a bitmap source.
        /// </summary>
        /// <returns>A *BitmapSource* of the captured screen, or null if capture fails.</returns>
        public BitmapSource? CaptureScreen()
        {
            try
            {
                var dpi = VisualTreeHelper.GetDpi(Application.Current.MainWindow);
                // SystemParameters reports device-independent units; multiplying by the DPI scale
                // gives physical pixels, for example 1280 x 1.5 = 1920.
                int screenWidth = (int)(SystemParameters.PrimaryScreenWidth * dpi.DpiScaleX);
                int screenHeight = (int)(SystemParameters.PrimaryScreenHeight * dpi.DpiScaleY);

                // Only the primary screen is captured, from its origin; other monitors are not in
                // the image.
                using (var bitmap = new System.Drawing.Bitmap(screenWidth, screenHeight))
                {
                    using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        graphics.CopyFromScreen(0, 0, 0, 0, bitmap.Size);
                    }
                    var bitmapImage = new BitmapImage();
                    using (var stream = new MemoryStream())
                    {
                        bitmap.Save(stream, ImageFormat.Png);
                        stream.Position = 0;
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = stream;
                        // OnLoad decodes the whole image during EndInit, so the stream can be
                        // disposed right after; without it the bitmap would read a closed stream.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        // Freezing makes the bitmap immutable and usable from any thread, and lets
                        // brushes reuse it cheaply.
                        bitmapImage.Freeze();
                    }

                    _captura = bitmapImage;
                    return bitmapImage;
                }
            }
            catch (Exception ex)
            {
                // On failure the previous capture, if any, remains and is still used for the lens.
                MessageBox.Show($"Error al capturar la pantalla: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Creates a zoomed view of the captured screen content for the magnifier.
        /// Calculates the appropriate crop area based on the magnifier's position, size, and zoom level.
        /// Returns the zoomed content as an image brush, or null if there is nothing to show.
        /// </summary>
        public ImageBrush? UpdateMagnifier(double mx, double my, double width, double height, bool esCircular)
        {
            // With no capture there is nothing to show; callers then keep the previous fill.
            if (!IsCapturadaValid) return null;

            // Calcula el tamaño del área de corte en función del nivel de zoom.
            double adjustment = 2.0; // Pixeles hacia afuera de las líneas del zoom.
            // This is half of the source width, for example (202 - 2) / (2 x 2) = 50 pixels either
            // side of the centre at 2x.
            double cropWidth = (width - adjustment) / (2.0 * _zoomLevel);
            double cropHeight = (height - adjustment) / (2.0 * _zoomLevel);
            // Clamped at the left and top edges; the window is shifted rather than shrunk, so near
            // an edge the image is off-centre.
            double cropX = Math.Max(0, mx - cropWidth);
            double cropY = Math.Max(0, my - cropHeight);
            // Now the full source width, (202 - 2) / 2 = 100, cut back so the rectangle does not
            // go past the right or bottom of the capture.
            cropWidth = Math.Min((width - adjustment) / _zoomLevel, _captura!.PixelWidth - cropX);
            cropHeight = Math.Min((height - adjustment) / _zoomLevel, _captura.PixelHeight - cropY);

            // Muestra la imagen ampliada en el nuevo tamaño de la lupa.
            if (cropWidth > 0 && cropHeight > 0)
            {
                // Truncating to int can drop up to one pixel per side; a size of zero leaves the
                // current fill unchanged.
                var rect = new Int32Rect((int)cropX, (int)cropY, (int)cropWidth, (int)cropHeight);
                var cropped = new CroppedBitmap(_captura, rect);
                var imageBrush = new ImageBrush(cropped)
                {
                    AlignmentX = AlignmentX.Center,
                    AlignmentY = AlignmentY.Center,
                    Stretch = Stretch.Fill
                };

                // Actualiza solo el contenido del magnificador sin modificar su tamaño o posición.
                return imageBrush;
            }
            return null;
        }

        /// <summary>
        /// Adjusts the zoom level of the magnifier based on a delta value.
        /// </summary>
        /// <param name="delta">The amount to adjust the zoom level by. Positive values zoom in, negative values zoom out.</param>
        public void AdjustZoom(double delta)
        {
            // Multiplicative, so a delta of -1 or below gives zero or less, which the clamp raises
            // to 1x.
            double newZoom = _zoomLevel * (1 + delta);
            _zoomLevel = Math.Clamp(newZoom, Config.Zoom.MinLevel, Config.Zoom.MaxLevel);
        }
    }
}
