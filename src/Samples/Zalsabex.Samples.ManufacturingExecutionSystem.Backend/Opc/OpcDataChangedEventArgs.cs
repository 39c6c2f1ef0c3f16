/*
 * Carries the name and new string value of a changed OPC variable, and both are set only in the
 * constructor.
 */
using System;

namespace Zalsabex.Samples.ManufacturingExecutionSystem.Backend.Opc
{
    public class OpcDataChangedEventArgs : EventArgs
    {
        public OpcDataChangedEventArgs(string variableName, string value)
        {
            Value = value;
            VariableName = variableName;
        }

        public string Value { get; private set; }

        public string VariableName { get; private set; }
    }
}
