using System.Windows;

namespace Lapiz2
{
    public partial class App : Application
    {
    }
}
