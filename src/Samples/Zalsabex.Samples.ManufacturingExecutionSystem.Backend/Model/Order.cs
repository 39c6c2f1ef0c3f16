/*
 * Production order whose state moves from Initial to InProduction to Closed to Shipped through
 * Dispatch, Close and ShipToCustomer. Each of these methods checks the current state first, then
 * sets the new state and appends a newly created lot to Lots. The planned quantity can be changed
 * only while the order is still Initial. The actual quantity is the sum of the quantities of all
 * its lots. The injected context supplies new lot instances, the equipment in-use check and the
 * number-uniqueness check, so it must be set before any of those run.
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
    public class Order : BusinessObjectBase<Order>
    {
        #region Fields
        /// <summary>
        /// The minimum planned quantity is also built into the quantity rule's message, which reads
        /// "at least 10".
        /// </summary>
        const double _minPlannedQuantity = 10;

        [IncludeInSerialization]
        internal Guid _id;
        [IncludeInSerialization]
        internal string _name;
        [IncludeInSerialization]
        internal string _number;
        [IncludeInSerialization]
        internal double _plannedQuantity;
        [IncludeInSerialization]
        internal OrderState _state;
        [IncludeInSerialization]
        internal Guid _customerID;
        [IncludeInSerialization]
        internal Guid _materialID;
        readonly MasterRef<Customer> _customerRef;
        readonly AggregateLink<Material> _materialAggregation;
        #endregion

        #region Constructor

        public Order()
        {
            _id = Guid.NewGuid();
            _name = string.Empty;
            _number = string.Empty;
            // A planned quantity of 0 is below the minimum of 10, and Material starts null, so a
            // new order is invalid until both are set.
            _plannedQuantity = 0;
            _state = OrderState.Initial;
            _customerID = default(Guid);
            _materialID = default(Guid);
            Lots = new CompositeCollection<Lot>();
            // A lot that fails its own validation is rejected here, with that lot's message.
            Lots.BeforeAdd += (s, e) =>
            {
                if (e.Entity.Validate() == false)
                {
                    throw new ValidationException(e.Entity.ValidationMessage);
                }
            };
            _customerRef = new MasterRef<Customer>();
            _materialAggregation = new AggregateLink<Material>();

            AddRule(new ValidationRule(new ValidationException("Please fill in a name."), ValidateNameRequired));
            AddRule(new ValidationRule(new ValidationException("Please fill in a number."), ValidateNumberRequired));
            AddRule(new ValidationRule(new ValidationException("Please specify a material."), ValidateMaterialRequired));
            AddRule(new ValidationRule(new ValidationException("An order with this number already exists."), ValidateNumberUnique));
            AddRule(new ValidationRule(new ValidationException($"The planned quantity has to be at least {_minPlannedQuantity}."), ValidateQuantityRange));
        }

        #endregion
        #region Properties
        [BusinessContext]
        ApplicationContext Context { get; set; }

        /// <summary>
        /// Gibt die Id des Auftrags zurück.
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

        [CrudPropertyConfiguration("Planned Quantity")]
        public double PlannedQuantity
        {
            get => _plannedQuantity;
            set
            {
                // This guard throws before anything is assigned, so after dispatch the stored
                // quantity and the quantity of the closing lot cannot change.
                if (State != OrderState.Initial)
                {
                    throw new ValidationException("The planned quantity can only be changed in initial state.");
                }

                _plannedQuantity = value;
                SendPropertyChanged(nameof(PlannedQuantity));
                Validate();
            }
        }

        [CrudPropertyConfiguration("Actual Quantity", IsEnabledInEdit = false, IsEnabledInNew = false)]
        public double ActualQuantity => Lots.Sum(it => it.Quantity);

        [CrudPropertyConfiguration]
        public OrderState State
        {
            get => _state;
            // Only the three transition methods change the state, because the setter is private.
            private set
            {
                _state = value;
                SendPropertyChanged(nameof(State));
                Validate();
            }
        }

        [ForeignKey(typeof(Customer))]
        Guid CustomerID { get => _customerID; set => _customerID = value; }
        public Customer Customer => _customerRef.Value;

        [ForeignKey(typeof(Material))]
        Guid MaterialID { get => _materialID; set => _materialID = value; }
        /// <summary>
        /// In the CRUD form, the material can be chosen only when the order is created and is
        /// read-only afterwards.
        /// </summary>
        [CrudPropertyConfiguration(IsEnabledInEdit = false, IsEnabledInNew = true)]
        public Material Material
        {
            get => _materialAggregation.Value;
            set
            {
                _materialAggregation.Value = value;
                SendPropertyChanged(nameof(Material));
                Validate();
            }
        }

        /// <summary>
        /// Gibt die Lose des Auftrags zurück.
        /// </summary>
        [CrudPropertyConfiguration(DisplayInGrid = false, DisplayInModification = false)]
        public CompositeCollection<Lot> Lots { get; set; }

        #endregion
        #region Overrides

        public override string Descriptor => Name + " - " + Number;

        #endregion

        #region Functions

        public void Dispatch(Equipment equipment)
        {
            if (State != OrderState.Initial)
            {
                throw new ValidationException("The order is already dispatched.");
            }

            if (equipment == null)
            {
                throw new ValidationException("Please specify an equipment.");
            }

            // The search covers every lot in the context, not just this order's lots, so an
            // equipment stays busy until the order holding it closes.
            if (Context.Lots.Any(it => it.Equipment == equipment))
            {
                throw new ValidationException($"The equipment {equipment.Descriptor} is in use.");
            }

            // The state is set before the new lot is created and added.
            State = OrderState.InProduction;

            var newLot = Context.CreateInstance<Lot>(() => new Lot());
            // The lot number is the decimal tick count of the local time, and it goes through the
            // lot's number-uniqueness rule when the lot is added.
            newLot.Number = DateTime.Now.Ticks.ToString();
            newLot.Equipment = equipment;
            newLot.Quantity = 0.0;
            Lots.Add(newLot);
        }

        public void Close(Equipment equipment)
        {
            // Only an order in production can be closed, so Close cannot run before Dispatch or
            // twice.
            if (State != OrderState.InProduction)
            {
                throw new ValidationException("The order is not in production.");
            }

            if (equipment == null)
            {
                throw new ValidationException("Please specify an equipment.");
            }

            State = OrderState.Closed;

            // Clearing the equipment on each lot of this order frees those equipments for other
            // orders to dispatch to.
            foreach (var lot in Lots.Where(it => it.Equipment != null))
            {
                lot.Equipment = null;
            }

            var newLot = Context.CreateInstance<Lot>(() => new Lot());
            newLot.Number = DateTime.Now.Ticks.ToString();
            newLot.Equipment = null;
            // The closing lot records the planned quantity and has no equipment.
            newLot.Quantity = PlannedQuantity;
            Lots.Add(newLot);
        }

        public void ShipToCustomer()
        {
            if (State != OrderState.Closed)
            {
                // This single check rejects both an order that is not yet closed and one that has
                // already been shipped, because Shipped is not Closed.
                throw new ValidationException("The order is not closed or has already been shipped.");
            }

            State = OrderState.Shipped;

            var newLot = Context.CreateInstance<Lot>(() => new Lot());
            newLot.Number = DateTime.Now.Ticks.ToString();
            newLot.Equipment = null;
            newLot.Quantity = PlannedQuantity;
            // Only the lot created by shipping is flagged as a customer lot.
            newLot.IsCustomerLot = true;
            Lots.Add(newLot);
        }

        #endregion
        #region Validation Functions

        bool ValidateNameRequired() => ValidateStringNotEmpty(Name);

        bool ValidateNumberRequired() => ValidateStringNotEmpty(Number);

        bool ValidateMaterialRequired() => Material != null;

        /// <summary>
        /// This order's own ID is excluded, and number matching is exact and case-sensitive.
        /// </summary>
        bool ValidateNumberUnique() => !Context.Orders.Where(it => it.ID != ID).Where(it => it.Number == Number).Any();

        /// <summary>
        /// For example, 9.5 fails and 10 passes.
        /// </summary>
        bool ValidateQuantityRange() => PlannedQuantity >= _minPlannedQuantity;
        #endregion
    }
}
