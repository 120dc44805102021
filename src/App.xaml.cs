using System.Windows;

namespace TaskViewer
{
    public partial class App : Application
    {
    }
}
