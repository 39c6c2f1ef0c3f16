/*
 * Material business object holding a name, a number and a stock quantity, each serialized together
 * with a generated ID. Every setter stores the value, raises a change notification and
 * re-validates against the four rules registered in the constructor. The number-uniqueness rule
 * searches every material in the injected application context, so that context must be set before
 * validation runs. Orders reference a material through an aggregate link.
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
    public class Material : BusinessObjectBase<Material>
    {
        #region Fields
        [IncludeInSerialization]
        internal Guid _id = Guid.NewGuid();
        [IncludeInSerialization]
        internal string _name = string.Empty;
        [IncludeInSerialization]
        internal string _number = string.Empty;
        [IncludeInSerialization]
        internal double _stockQuantity = 0;
        #endregion
        #region Constructor

        public Material()
        {
            AddRule(new ValidationRule(new ValidationException("Please fill in a name."), ValidateNameRequired));
            AddRule(new ValidationRule(new ValidationException("Please fill in a number."), ValidateNumberRequired));
            AddRule(new ValidationRule(new ValidationException("A material with this number already exists."), ValidateNumberUnique));
            // These four rules mean a new material, with an empty name and number, fails
            // validation until both fields are filled in.
            AddRule(new ValidationRule(new ValidationException("Negative stock quantities are not allowed."), ValidateQuantityPositive));
        }

        #endregion
        #region Properties

        [BusinessContext]
        ApplicationContext Context { get; set; }

        /// <summary>
        /// Gibt die Id des Materials zurück.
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

        [CrudPropertyConfiguration("Stock Quantity")]
        public double StockQuantity
        {
            get => _stockQuantity;
            set
            {
                _stockQuantity = value;
                SendPropertyChanged(nameof(StockQuantity));
                Validate();
            }
        }

        #endregion
        #region Overrides

        /// <summary>
        /// Empty name and number yield " - ".
        /// </summary>
        public override string Descriptor => Name + " - " + Number;

        #endregion
        #region Validation Functions

        bool ValidateNameRequired() => ValidateStringNotEmpty(Name);

        bool ValidateNumberRequired() => ValidateStringNotEmpty(Number);

        /// <summary>
        /// This material's own ID is excluded, and number matching is exact and case-sensitive.
        /// </summary>
        bool ValidateNumberUnique() => !Context.Materials.Where(it => it.ID != ID).Where(it => it.Number == Number).Any();

        /// <summary>
        /// Zero stock is valid, and only values below zero fail.
        /// </summary>
        bool ValidateQuantityPositive() => StockQuantity >= 0;

        #endregion
    }
}
