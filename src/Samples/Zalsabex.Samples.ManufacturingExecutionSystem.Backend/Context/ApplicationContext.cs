using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Zalsabex.BusinessCore;
using Zalsabex.BusinessCore.Validation.Exceptions;
using Zalsabex.Samples.ManufacturingExecutionSystem.Backend.DomainModel;
using Zalsabex.Samples.ManufacturingExecutionSystem.Backend.Opc;
using Zalsabex.Stasy;
using Zalsabex.Stasy.SyncProvider;

namespace Zalsabex.Samples.ManufacturingExecutionSystem.Backend.Context
{
    /// <summary>
    /// Owns the three root collections. Initialize loads them from the sync provider, and from then
    /// on any change writes all three back.
    /// </summary>
    public class ApplicationContext
    {
        #region Fields
        readonly ListSyncProvider _syncProvider;
        bool _isSyncing;
        #endregion

        #region Constructor

        public ApplicationContext(ListSyncProvider syncProvider, FileOpcDataService opcDataService)
        {
            _syncProvider = syncProvider;
            OpcDataService = opcDataService;
            // Empty roots exist before Initialize so that CreateInstance and the validation rules
            // have something to query.
            Customers = Root(new CompositeCollection<Customer>());
            Materials = Root(new CompositeCollection<Material>());
            Equipments = Root(new CompositeCollection<Equipment>());
        }

        #endregion
        #region Properties

        public FileOpcDataService OpcDataService { get; }

        public CompositeCollection<Customer> Customers { get; private set; }

        public CompositeCollection<Material> Materials { get; private set; }

        public CompositeCollection<Equipment> Equipments { get; private set; }

        /// <summary>
        /// Gibt die Aufträge aller Kunden zurück.
        /// </summary>
        public IEnumerable<Order> Orders => Customers.SelectMany(it => it.Orders);

        /// <summary>
        /// Gibt die Lose aller Aufträge zurück.
        /// </summary>
        public IEnumerable<Lot> Lots => Orders.SelectMany(it => it.Lots);

        #endregion
        #region Functions

        public T CreateInstance<T>(Func<T> create)
        {
            var entity = create();
            Join(entity);
            return entity;
        }

        /// <summary>
        /// Loads all data and from then on saves every change.
        /// </summary>
        public void Initialize()
        {
            // Initialize replaces the roots, so entities added before it are dropped. Saving is
            // still off at that point, so they were never written.
            Materials = Root(_syncProvider.Load<Material>());
            Equipments = Root(_syncProvider.Load<Equipment>());
            Customers = Root(_syncProvider.Load<Customer>());

            // Loaded entities were not made through CreateInstance, so each one, down to the lots,
            // is joined here. Orders and Lots are read from the Customers root just assigned.
            foreach (var entity in Materials.Cast<object>().Concat(Equipments).Concat(Customers).Concat(Orders).Concat(Lots))
            {
                Join(entity);
            }

            // This is set last, so loading and joining trigger no saves.
            _isSyncing = true;
        }

        CompositeCollection<T> Root<T>(CompositeCollection<T> roots) where T : BusinessObjectBase<T>
        {
            roots.BeforeAdd += (s, e) =>
            {
                // The rules run before insertion. Throwing aborts the add and leaves the root
                // unchanged.
                if (e.Entity.Validate() == false)
                {
                    throw new ValidationException(e.Entity.ValidationMessage);
                }
            };
            roots.Changed += Save;
            return roots;
        }

        void Join(object entity)
        {
            // This sets the single property marked BusinessContext, private ones included. Single
            // throws if a type declares none, or more than one.
            entity.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Single(it => it.IsDefined(typeof(BusinessContextAttribute)))
                .SetValue(entity, this);

            ((INotifyPropertyChanged)entity).PropertyChanged += Save;
            // The child collections are watched too, so adding or removing an order or a lot also
            // saves.
            if (entity is Customer customer)
            {
                customer.Orders.Changed += Save;
            }
            else if (entity is Order order)
            {
                order.Lots.Changed += Save;
            }
        }

        /// <summary>
        /// Every change writes all three roots, not only the one that changed.
        /// </summary>
        void Save(object sender, EventArgs e)
        {
            if (!_isSyncing)
            {
                return;
            }

            _syncProvider.Save(Materials);
            _syncProvider.Save(Equipments);
            _syncProvider.Save(Customers);
        }

        #endregion
    }
}
