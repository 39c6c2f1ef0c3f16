// Stands in for the maker's Zalsabex.BusinessCore library.
using System;

namespace Zalsabex.BusinessCore.Validation
{
    public interface IValidatable
    {
        string ValidationMessage { get; }

        bool Validate();
    }

    public class ValidationRule
    {
        public ValidationRule(Exceptions.ValidationException exception, Func<bool> isValid)
        {
            Exception = exception;
            IsValid = isValid;
        }

        public Exceptions.ValidationException Exception { get; }

        public Func<bool> IsValid { get; }
    }
}

namespace Zalsabex.BusinessCore.Validation.Exceptions
{
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }
}
