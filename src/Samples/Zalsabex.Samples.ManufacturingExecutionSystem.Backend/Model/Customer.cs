/*
 * Customer business object that holds a name and a number and owns a collection of orders. Each
 * setter stores the value, raises a change notification and then re-runs validation. Validation
 * uses the three rules registered in the constructor. The uniqueness rule queries every customer
 * in the injected application context, so that context must be set before validation runs. Adding
 * an order requires the order to pass its own validation, and removing one requires it to still be
 * in its initial state.
 */
using System;
using System.Linq;
using Zalsabex.BusinessCore;
using Zalsabex.BusinessCore.Validation;
using Zalsabex.BusinessCore.Validation.Exceptions;
using Zalsabex.Crud;
using Zalsabex.Samples.ManufacturingExecutionSystem.Backend.Context;
using Zalsabex.Stasy;
using Zalsabex.Stasy.SyncProvider;

namespace Zalsabex.Samples.ManufacturingExecutionSystem.Backend.DomainModel
{
    public class Customer : BusinessObjectBase<Customer>
    {
        #region Fields
        [IncludeInSerialization]
        internal Guid _id = Guid.NewGuid();
        [IncludeInSerialization]
        internal string _name = string.Empty;
        [IncludeInSerialization]
        internal string _number = string.Empty;

        #endregion

        #region Constructor

        public Customer()
        {
            Orders = new CompositeCollection<Order>();
            // Throwing here stops an invalid order from entering the collection, and the error
            // carries the order's own validation message.
            Orders.BeforeAdd += (s, e) =>
            {
                if (e.Entity.Validate() == false)
                {
                    throw new ValidationException(e.Entity.ValidationMessage);
                }
            };

            // An order that is in production, closed or shipped cannot be removed, so an order's
            // history stays attached once work has started.
            Orders.BeforeRemove += (s, e) =>
            {
                if (e.Entity.State != OrderState.Initial)
                {
                    throw new ValidationException("Only orders in initial state can be deleted.");
                }
            };

            AddRule(new ValidationRule(new ValidationException("Please fill in a name."), ValidateNameRequired));
            AddRule(new ValidationRule(new ValidationException("Please fill in a number."), ValidateNumberRequired));
            // Each rule pairs a predicate with the exception whose message is reported when that
            // predicate returns false.
            AddRule(new ValidationRule(new ValidationException("A customer with this number already exists."), ValidateNumberUnique));
        }

        #endregion
        #region Properties

        [BusinessContext]
        ApplicationContext Context { get; set; }

        /// <summary>
        /// Gibt die Id des Kunden zurück.
        /// </summary>
        [PrimaryKey]
        public Guid ID => _id;

        [CrudPropertyConfiguration]
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                SendPropertyChanged(nameof(Name));
                Validate();
            }
        }

        [CrudPropertyConfiguration]
        public string Number
        {
            get => _number;
            set
            {
                _number = value;
                SendPropertyChanged(nameof(Number));
                Validate();
            }
        }

        [CrudPropertyConfiguration(DisplayInGrid = false, DisplayInModification = false)]
        public CompositeCollection<Order> Orders { get; set; }
        #endregion
        #region Overrides

        /// <summary>
        /// For example, name "Alpha" and number "17" give "Alpha - 17", and a fresh customer gives
        /// " - ".
        /// </summary>
        public override string Descriptor => Name + " - " + Number;

        #endregion
        #region Validation Functions

        bool ValidateNameRequired() => ValidateStringNotEmpty(Name);

        bool ValidateNumberRequired() => ValidateStringNotEmpty(Number);

        /// <summary>
        /// Excluding this customer's own ID keeps its current number from counting as a duplicate,
        /// and the string match is exact and case-sensitive.
        /// </summary>
        bool ValidateNumberUnique() => !Context.Customers.Where(it => it.ID != ID).Where(it => it.Number == Number).Any();

        #endregion
    }
}
