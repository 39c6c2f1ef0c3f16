/*
 * Wires a CRUD display to the application context's customers (with their orders as children),
 * materials and equipment, so the display can add, remove, edit and run custom order actions on
 * them. Each remove and custom action asks for confirmation in a message box before it changes
 * data. Both edit callbacks validate the object and throw a ValidationException when it fails, and
 * the handler attached to the display's UnhandledRuntimeException event shows such failures as
 * message boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Zalsabex.BusinessCore.Validation.Exceptions;
using Zalsabex.Crud;
using Zalsabex.Samples.ManufacturingExecutionSystem.Backend.Context;
using Zalsabex.Samples.ManufacturingExecutionSystem.Backend.DomainModel;

namespace Zalsabex.Samples.ManufacturingExecutionSystem.WpfGui
{
    /// <summary>
    /// Interaction logic for MasterData.xaml
    /// </summary>
    public partial class MasterData : Page
    {
        /// <summary>
        /// Shared by every registered operation, so all lists and new instances come from this one
        /// context.
        /// </summary>
        readonly ApplicationContext _context;

        /// <summary>
        /// Initializes a new instance of the <see cref="MasterData"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public MasterData(ApplicationContext context)
        {
            _context = context;

            // Must run before crudDisplay is used, because the XAML-generated field is only
            // assigned here.
            InitializeComponent();

            // Subscribed before any type is registered.
            crudDisplay.UnhandledRuntimeException += crudDisplay_UnhandledRuntimeException;

            // Edit returns the same object, so changes apply to it in place; new customers come
            // from the context factory and need no extra setup.
            crudDisplay.CrudManager.RegisterType(() => _context.Customers)
                .DefineAddOperation(c => _context.Customers.Add(c), () => _context.CreateInstance<Customer>(() => new Customer()), c => { })
                .DefineRemoveOperation(c =>
                               {
                                   // Delete confirmation
                                   Delete("Really delete customer?", () => _context.Customers.Remove(c));
                               })
                .DefineEditOperation(c => c, c => CancelOrCommitEdit(c), c => CancelOrCommitEdit(c))
                .RegisterChildType<Order>()
                    .DefineAddOperation(
                            (c, o) => c.Orders.Add(o),
                            () => _context.CreateInstance<Order>(() => new Order()),
                            o => { }
                        )
                    .DefineRemoveOperation((c, o) =>
                    {
                        // Orders are removed through the parent customer's Orders collection, not
                        // through a top-level set.
                        Delete("Really delete Order?", () => c.Orders.Remove(o));
                    })
                    .DefineEditOperation(o => o, o => CancelOrCommitEdit(o), o => CancelOrCommitEdit(o))
                    .DefineCustomOperation(o => DispatchOrCloseOrder(o, false), "Dispatch")
                    .DefineCustomOperation(o => DispatchOrCloseOrder(o, true), "Close")
                    .DefineCustomOperation(o => HandleGenericOperation(() => o.ShipToCustomer()), "Ship to customer");

            crudDisplay.CrudManager.RegisterType(() => _context.Materials)
                .DefineAddOperation(m => _context.Materials.Add(m), () => _context.CreateInstance<Material>(() => new Material()), c => { })
                .DefineRemoveOperation(m =>
                               {
                                   // Delete confirmation
                                   Delete("Really delete material?", () => _context.Materials.Remove(m));
                               })
                .DefineEditOperation(m => m, m => CancelOrCommitEdit(m), m => CancelOrCommitEdit(m));

            crudDisplay.CrudManager.RegisterType(() => _context.Equipments)
                .DefineAddOperation(e => _context.Equipments.Add(e), () => _context.CreateInstance<Equipment>(() => new Equipment()), c => { })
                .DefineRemoveOperation(e =>
                               {
                                   // Delete confirmation
                                   Delete("Really delete equipment?", () => _context.Equipments.Remove(e));
                               })
                .DefineEditOperation(e => e, e => CancelOrCommitEdit(e), e => CancelOrCommitEdit(e));
        }

        /// <summary>
        /// Both edit callbacks call this method, so an object failing Validate throws with its
        /// ValidationMessage whichever callback runs.
        /// </summary>
        private void CancelOrCommitEdit(Zalsabex.BusinessCore.Validation.IValidatable bo)
        {
            if (!bo.Validate())
                throw new ValidationException(bo.ValidationMessage);
        }

        private void Delete(string question, Action del)
        {
            // Only Yes runs the deletion; No or closing the box leaves the data unchanged.
            MessageBoxResult result = MessageBox.Show(question, "Question", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
                del();
        }

        void crudDisplay_UnhandledRuntimeException(object sender, System.UnhandledExceptionEventArgs e)
        {
            // Validation failures get their own caption; other exceptions show their message, and
            // a non-Exception object gets a fixed text.
            if (e.ExceptionObject is ValidationException ve)
            {
                MessageBox.Show(ve.Message, "The data is not valid", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else if (e.ExceptionObject is Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                MessageBox.Show("An unknown error occured.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Confirmation gate for custom order actions such as shipping; the action runs only on
        /// Yes.
        /// </summary>
        private void HandleGenericOperation(Action operation)
        {
            MessageBoxResult result = MessageBox.Show("Please confirm!", "Operation", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
                operation();
        }

        /// <summary>
        /// Passes close=true to close the order and false to dispatch it, both with the context's
        /// first equipment.
        /// </summary>
        private void DispatchOrCloseOrder(Order o, bool close)
        {
            MessageBox.Show("TODO: Display a SekectEquipment Dialog. Here: First equipment found is used to execute the operation...", "TODO", MessageBoxButton.OK);

            // If the context has no equipment, First throws an InvalidOperationException before
            // the order is touched.
            if (close)
                o.Close(_context.Equipments.First());
            else
                o.Dispatch(_context.Equipments.First());
        }
    }
}
