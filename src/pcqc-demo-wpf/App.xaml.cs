using System;
using System.Windows;

namespace Zalsabex.Samples.ManufacturingExecutionSystem.WpfGui
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
        }
    }
}
