/*
 * Lot business object that records a quantity under a number and can be flagged as belonging to a
 * customer. It links to its owning order through a master reference and to an optional equipment
 * through an aggregate link. Each link is paired with a private, serialized foreign-key ID.
 * Setters validate after notifying. The number-uniqueness rule searches every lot in the injected
 * context, so the context must be set before validation runs. Orders create lots when they are
 * dispatched, closed and shipped.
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
    public class Lot : BusinessObjectBase<Lot>
    {
        #region Fields
        [IncludeInSerialization]
        internal Guid _id = Guid.NewGuid();
        [IncludeInSerialization]
        internal string _number = string.Empty;
        [IncludeInSerialization]
        internal double _quantity = 0;
        [IncludeInSerialization]
        internal bool _isCustomerLot = false;
        [IncludeInSerialization]
        internal Guid _orderID;
        [IncludeInSerialization]
        internal Guid _equipmentID;
        /// <summary>
        /// Order has only a getter in this class and reads through this reference, so the lot
        /// cannot change its owner itself.
        /// </summary>
        readonly MasterRef<Order> _orderRef;
        readonly AggregateLink<Equipment> _equipmentAggregation;
        #endregion

        #region Constructor

        public Lot()
        {
            _equipmentAggregation = new AggregateLink<Equipment>();
            _orderRef = new MasterRef<Order>();
            AddRule(new ValidationRule(new ValidationException("Please fill in a number."), ValidateNumberRequired));
            AddRule(new ValidationRule(new ValidationException("A material with this number already exists."), ValidateNumberUnique));
            // The quantity rule allows zero, which matters because dispatching an order creates a
            // lot with quantity 0.
            AddRule(new ValidationRule(new ValidationException("Negative stock quantities are not allowed."), ValidateQuantityPositive));
        }

        #endregion
        #region Properties
        [BusinessContext]
        ApplicationContext Context { get; set; }

        /// <summary>
        /// Gibt die Id des Loses zurück.
        /// </summary>
        [PrimaryKey]
        public Guid ID => _id;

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

        [CrudPropertyConfiguration]
        public double Quantity
        {
            get => _quantity;
            set
            {
                _quantity = value;
                SendPropertyChanged(nameof(Quantity));
                Validate();
            }
        }

        [CrudPropertyConfiguration("Is for customer")]
        public bool IsCustomerLot
        {
            get => _isCustomerLot;
            set
            {
                _isCustomerLot = value;
                SendPropertyChanged(nameof(IsCustomerLot));
                Validate();
            }
        }

        /// <summary>
        /// The private foreign-key property is backed by the serialized _orderID field and names
        /// Order as its target type.
        /// </summary>
        [ForeignKey(typeof(Order))]
        Guid OrderID { get => _orderID; set => _orderID = value; }
        public Order Order => _orderRef.Value;

        [ForeignKey(typeof(Equipment))]
        Guid EquipmentID { get => _equipmentID; set => _equipmentID = value; }
        [CrudPropertyConfiguration]
        public Equipment Equipment
        {
            get => _equipmentAggregation.Value;
            set
            {
                // Null is accepted here, and clearing the equipment is how a closed order frees
                // the equipment for Order.Dispatch's in-use check.
                _equipmentAggregation.Value = value;
                SendPropertyChanged(nameof(Equipment));
                Validate();
            }
        }

        #endregion
        #region Overrides

        public override string Descriptor => Number;

        #endregion
        #region Validation Functions

        bool ValidateNumberRequired() => ValidateStringNotEmpty(Number);

        /// <summary>
        /// The lot's own ID is excluded so that its current number does not count as a duplicate,
        /// and the comparison is exact.
        /// </summary>
        bool ValidateNumberUnique() => !Context.Lots.Where(it => it.ID != ID).Where(it => it.Number == Number).Any();

        /// <summary>
        /// For example, 0 passes and -0.5 fails.
        /// </summary>
        bool ValidateQuantityPositive() => Quantity >= 0;
        #endregion
    }
}
