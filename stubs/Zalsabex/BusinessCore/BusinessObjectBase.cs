// Stands in for the maker's Zalsabex.BusinessCore library.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zalsabex.BusinessCore.Validation;

namespace Zalsabex.BusinessCore
{
    public abstract class BusinessObjectBase<T> : INotifyPropertyChanged, IValidatable
    {
        readonly List<ValidationRule> _rules = new List<ValidationRule>();

        public event PropertyChangedEventHandler PropertyChanged;

        public string ValidationMessage { get; private set; } = string.Empty;

        public abstract string Descriptor { get; }

        public bool Validate()
        {
            var failed = _rules.FirstOrDefault(it => !it.IsValid());
            ValidationMessage = failed?.Exception.Message ?? string.Empty;
            return failed == null;
        }

        public override string ToString() => Descriptor;

        protected void AddRule(ValidationRule rule) => _rules.Add(rule);

        protected void SendPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected bool ValidateStringNotEmpty(string value) => !string.IsNullOrEmpty(value);
    }
}
