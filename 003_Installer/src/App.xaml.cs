using System.Windows;
using Microsoft.Win32;

namespace Installer
{
    public partial class App : Application
    {
    }
}
