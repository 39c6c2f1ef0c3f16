/*
 * Wires a file-backed sync provider and an OPC data service, which reads a variables file, into an
 * application context, initializes it, and shows a MasterData view over it. The Close command
 * closes the window, and a single-click press handled by Window_Drag moves it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Zalsabex.Samples.ManufacturingExecutionSystem.Backend.Context;
using Zalsabex.Samples.ManufacturingExecutionSystem.Backend.Opc;
using Zalsabex.Stasy.SyncProvider;

namespace Zalsabex.Samples.ManufacturingExecutionSystem.WpfGui
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			this.InitializeComponent();

			this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (sender, args) => this.Close()));

            // Paths are built from the current working directory, so they depend on where the
            // process is launched.
            string appDataDirectory = Environment.CurrentDirectory + "\\Data";
            var syncProvider = new ListSyncProvider(appDataDirectory);
            var opcDataService = new FileOpcDataService(this.Dispatcher, Environment.CurrentDirectory + "\\OPC\\Variables.txt");
            var appContext = new ApplicationContext(syncProvider, opcDataService);
            appContext.Initialize();

            // Content
            this.Content = new MasterData(appContext);
		}

		private void Window_Drag(object sender, MouseButtonEventArgs e)
		{
			// Double clicks are ignored, so only the first press of a click starts DragMove.
			if (e.ClickCount == 1)
				this.DragMove();
		}
	}
}
