using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace Zalsabex.Samples.ManufacturingExecutionSystem.Backend.Opc
{
    /// <summary>
    /// Reads the variables that an OPC server writes into a text file, one NAME=VALUE a line.
    /// </summary>
    public class FileOpcDataService
    {
        #region Fields
        const int _refreshInterval = 500;

        readonly Dispatcher _dispatcher;
        readonly string _fileName;
        readonly Dictionary<string, string> _cache;
        readonly Timer _timer;
        #endregion

        #region Constructor

        public FileOpcDataService(Dispatcher dispatcher, string fileName)
        {
            _dispatcher = dispatcher;
            _fileName = fileName;
            _cache = Read();
            _timer = new Timer(Refresh, null, _refreshInterval, _refreshInterval);
        }

        #endregion
        #region Properties

        public event EventHandler<OpcDataChangedEventArgs> DataChanged;

        public IEnumerable<KeyValuePair<string, string>> Cache => _cache;

        #endregion
        #region Functions

        Dictionary<string, string> Read()
        {
            var variables = new Dictionary<string, string>();
            if (File.Exists(_fileName))
            {
                foreach (var line in File.ReadAllLines(_fileName).Select(it => it.Split(new[] { '=' }, 2)).Where(it => it.Length == 2))
                {
                    variables[line[0].Trim()] = line[1].Trim();
                }
            }

            return variables;
        }

        void Refresh(object state)
        {
            Dictionary<string, string> variables;
            try
            {
                variables = Read();
            }
            catch (IOException)
            {
                // The OPC server is writing the file: read it next time.
                return;
            }

            _dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => Update(variables)));
        }

        void Update(Dictionary<string, string> variables)
        {
            foreach (var variable in variables.Where(it => !_cache.TryGetValue(it.Key, out var value) || value != it.Value).ToList())
            {
                _cache[variable.Key] = variable.Value;
                DataChanged?.Invoke(this, new OpcDataChangedEventArgs(variable.Key, variable.Value));
            }
        }

        #endregion
    }
}
