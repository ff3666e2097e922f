using System.Windows;

namespace CysaDex
{
    public partial class App : Application
    {
    }
}
