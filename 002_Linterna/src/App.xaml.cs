using System.Windows;

namespace Linterna
{
    public partial class App : Application
    {
    }
}
