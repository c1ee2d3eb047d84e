using System.Windows;

namespace ILOG.Controls.Gantt.Example
{
    public partial class App : Application
    {
    }
}
