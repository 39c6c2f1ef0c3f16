#region Original namespaces
using System;
using System.Windows;
#endregion

#region Rebound namespaces
using environment = System.Environment;
#endregion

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
