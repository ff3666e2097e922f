/*
 * WPF application class; its parameterless constructor runs no extra startup code.
 */
using System.Windows;

namespace GarleZa
{
    public partial class App : Application
    {
        public App()
        {
        }
    }
}
