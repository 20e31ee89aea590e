using System.IO;
using System.Windows.Input;
using System.Windows.Media;

namespace Lupa
{
    /// <summary>
    /// Contains static configuration parameters for the Lupa application.
    /// Organized into logical groups (Magnifier, UI, Inertia, Zoom) for clarity.
    /// These values are fixed and do not change during execution, except the background color.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Configuration related to the magnifier's size and appearance.
        /// </summary>
        public static class Magnifier
        {
            /// <summary>
            /// Maximum allowed size for the magnifier as a ratio of the screen's smaller dimension.
            /// </summary>
            public const double MaxSizeRatio = 0.75;

            /// <summary>
            /// Minimum allowed size for the magnifier in pixels.
            /// </summary>
            public const double MinSize = 50;

            /// <summary>
            /// Initial size ratio of the magnifier relative to the screen's height.
            /// </summary>
            public const double InitialSizeRatio = 0.1875;

            /// <summary>
            /// Thickness of the magnifier's border in pixels.
            /// </summary>
            public const double BorderThickness = 2;

            /// <summary>
            /// Opacity of the magnifier's drop shadow effect.
            /// </summary>
            public const double ShadowOpacity = 0;

            /// <summary>
            /// Depth of the magnifier's drop shadow effect.
            /// </summary>
            public const double ShadowDepth = 0;

            /// <summary>
            /// Blur radius of the magnifier's drop shadow effect.
            /// </summary>
            public const double ShadowBlurRadius = 10;

            /// <summary>
            /// Color of the magnifier's border and shadow.
            /// </summary>
            public static readonly Color BorderColor = Colors.Turquoise;
        }

        /// <summary>
        /// Configuration related to the user interface elements.
        /// </summary>
        public static class UI
        {
            /// <summary>
            /// Transparency level. Lower value means more transparency.
            /// </summary>
            public const double TransparencyLow = 0.05;

            /// <summary>
            /// Transparency level. Higher value means less transparency.
            /// </summary>
            public const double TransparencyHigh = 0.95;

            /// <summary>
            /// Background color for the main window. Its alpha is taken from the current transparency level.
            /// </summary>
            public static Color BackgroundColor = Colors.Black;

            /// <summary>
            /// Key for toggle shape.
            /// </summary>
            public const Key ShapeToggleKey = Key.V;

            /// <summary>
            /// Number of touches to toggle transparency.
            /// </summary>
            public const int TransparencyToggleTouchCount = 4;
        }

        /// <summary>
        /// Configuration related to inertia and manipulation behavior.
        /// </summary>
        public static class Inertia
        {
            /// <summary>
            /// Desired deceleration for magnifier movement (higher = stops faster).
            /// </summary>
            public const double DesiredDeceleration = 960e-6;

            /// <summary>
            /// Desired deceleration for resizing expansion (higher = resizing stops faster).
            /// </summary>
            public const double ExpansionDeceleration = 9.6e-6;
        }

        /// <summary>
        /// Configuration related to zoom levels.
        /// </summary>
        public static class Zoom
        {
            /// <summary>
            /// Minimum zoom level (1x). Effectively disables zoom.
            /// </summary>
            public const double MinLevel = 1.0;

            /// <summary>
            /// Maximum zoom level (10x).
            /// </summary>
            public const double MaxLevel = 10.0;

            /// <summary>
            /// Initial zoom level (2x).
            /// </summary>
            public const double InitialLevel = 2.0;
        }

        /// <summary>
        /// Entry point reserved for loading settings from a configuration file.
        /// Currently it does nothing and the default values are kept.
        /// </summary>
        /// <param name="rutaArchivo">File path containing the configuration.</param>
        public static void CargarConfig(string rutaArchivo)
        {
        }
    }
}
