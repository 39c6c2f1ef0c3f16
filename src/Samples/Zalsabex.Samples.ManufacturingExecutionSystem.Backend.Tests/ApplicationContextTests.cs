using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Xunit;
using Zalsabex.BusinessCore.Validation.Exceptions;
using Zalsabex.Samples.ManufacturingExecutionSystem.Backend.Context;
using Zalsabex.Samples.ManufacturingExecutionSystem.Backend.DomainModel;
using Zalsabex.Samples.ManufacturingExecutionSystem.Backend.Opc;
using Zalsabex.Stasy.SyncProvider;

namespace Zalsabex.Samples.ManufacturingExecutionSystem.Backend.Tests
{
    /// <summary>
    /// Drives the back end the way MainWindow and MasterData join it: a data folder, a variables file and one context.
    /// </summary>
    public class ApplicationContextTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary folder, so data saved by one test never
        /// reaches another. Dispose deletes the folder with everything in it.
        /// </summary>
        readonly string _directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly ApplicationContext _context;
        readonly Material _material;
        readonly Equipment _mixer;
        readonly Customer _customer;

        public ApplicationContextTests()
        {
            Directory.CreateDirectory(_directory);
            // This is written before the first context starts, so the mixer's variable
            // EQ_Mixer_LEVEL reads 15 from the start. No equipment in these tests is named so that
            // it follows OTHER.
            File.WriteAllText(VariablesFile, "EQ_Mixer_LEVEL=15\nOTHER=1\n");
            // Start runs Initialize, so the seed entities below are already saved through the
            // roots' Changed handlers.
            _context = Start();
            _material = Add<Material>(_context.Materials.Add, it => { it.Name = "Flour"; it.Number = "M1"; it.StockQuantity = 5; });
            _mixer = Add<Equipment>(_context.Equipments.Add, it => it.Name = "Mixer");
            _customer = Add<Customer>(_context.Customers.Add, it => { it.Name = "Bakery"; it.Number = "C1"; });
        }

        public void Dispose() => Directory.Delete(_directory, true);

        string VariablesFile => Path.Combine(_directory, "Variables.txt");

        ApplicationContext Start()
        {
            // Every context uses the same Data folder and the same variables file, so a later
            // Start loads what an earlier context saved.
            var context = new ApplicationContext(new ListSyncProvider(Path.Combine(_directory, "Data")), new FileOpcDataService(Dispatcher.CurrentDispatcher, VariablesFile));
            context.Initialize();
            return context;
        }

        T Add<T>(Action<T> add, Action<T> fill) where T : new()
        {
            // CreateInstance joins the entity to the context before fill runs, because uniqueness
            // rules query Context. Fill comes before add because the BeforeAdd handler validates
            // the entity and refuses it while it is incomplete.
            var entity = _context.CreateInstance(() => new T());
            fill(entity);
            add(entity);
            return entity;
        }

        Order AddOrder(string number, double plannedQuantity = 10) =>
            Add<Order>(_customer.Orders.Add, it => { it.Name = "Bread"; it.Number = number; it.Material = _material; it.PlannedQuantity = plannedQuantity; });

        /// <summary>
        /// This compares the exact message text, so rewording a message in the model breaks these
        /// tests.
        /// </summary>
        static void AssertRefused(string message, Action action) => Assert.Equal(message, Assert.Throws<ValidationException>(action).Message);

        [Fact]
        public void RootsTakeValidEntitiesAndRefuseInvalidOnes()
        {
            Assert.Equal(new[] { _customer }, _context.Customers);
            Assert.Equal(new[] { _material }, _context.Materials);
            Assert.Equal(new[] { _mixer }, _context.Equipments);

            AssertRefused("Please fill in a name.", () => Add<Customer>(_context.Customers.Add, it => it.Number = "C2"));
            AssertRefused("A customer with this number already exists.", () => Add<Customer>(_context.Customers.Add, it => { it.Name = "Shop"; it.Number = "C1"; }));
            AssertRefused("A material with this number already exists.", () => Add<Material>(_context.Materials.Add, it => { it.Name = "Salt"; it.Number = "M1"; }));
            AssertRefused("Negative stock quantities are not allowed.", () => Add<Material>(_context.Materials.Add, it => { it.Name = "Salt"; it.Number = "M2"; it.StockQuantity = -1; }));
            // Equipment has no number property. Its uniqueness rule compares names, so a second
            // "Mixer" is refused.
            AssertRefused("An equipment with this number already exists.", () => Add<Equipment>(_context.Equipments.Add, it => it.Name = "Mixer"));
            Assert.Single(_context.Customers);
            Assert.Single(_context.Materials);
            Assert.Single(_context.Equipments);
        }

        [Fact]
        public void OrderIsRefusedWithoutMaterialOrUnderTheMinimumQuantity()
        {
            AssertRefused("Please specify a material.", () => Add<Order>(_customer.Orders.Add, it => { it.Name = "Bread"; it.Number = "O1"; it.PlannedQuantity = 10; }));
            AssertRefused("The planned quantity has to be at least 10.", () => AddOrder("O1", 9));
            Assert.Empty(_context.Orders);
        }

        [Fact]
        public void DispatchPutsTheOrderInProductionOnAFreeEquipment()
        {
            var order = AddOrder("O1");
            order.Dispatch(_mixer);

            Assert.Equal(OrderState.InProduction, order.State);
            Assert.Same(_mixer, Assert.Single(order.Lots).Equipment);
            AssertRefused("The planned quantity can only be changed in initial state.", () => order.PlannedQuantity = 20);
            AssertRefused("The order is already dispatched.", () => order.Dispatch(_mixer));
            AssertRefused("The equipment Mixer is in use.", () => AddOrder("O2").Dispatch(_mixer));
        }

        [Fact]
        public void OnlyAnInitialOrderCanBeRemoved()
        {
            var initial = AddOrder("O1");
            var dispatched = AddOrder("O2");
            dispatched.Dispatch(_mixer);

            AssertRefused("Only orders in initial state can be deleted.", () => _customer.Orders.Remove(dispatched));
            _customer.Orders.Remove(initial);
            Assert.Equal(new[] { dispatched }, _context.Orders);
        }

        [Fact]
        public void CloseAndShipBookTheirLots()
        {
            var order = AddOrder("O1", 25);
            AssertRefused("The order is not in production.", () => order.Close(_mixer));
            order.Dispatch(_mixer);
            order.Close(_mixer);

            Assert.Equal(OrderState.Closed, order.State);
            Assert.Equal(25, order.ActualQuantity);

            order.ShipToCustomer();
            Assert.Equal(OrderState.Shipped, order.State);
            // ActualQuantity sums every lot: 0 from Dispatch, 25 from Close and 25 from the
            // customer lot, which gives 50.
            Assert.Equal(50, order.ActualQuantity);
            Assert.True(order.Lots.Last().IsCustomerLot);
            // The three lots come from Dispatch, Close and ShipToCustomer.
            Assert.Equal(3, _context.Lots.Count());
            AssertRefused("The order is not closed or has already been shipped.", () => order.ShipToCustomer());
            // Close cleared the equipment on the dispatch lot, so the mixer can be used again.
            AddOrder("O2").Dispatch(_mixer);
        }

        [Fact]
        public void ASecondContextFindsEveryChangeAgain()
        {
            var oven = Add<Equipment>(_context.Equipments.Add, it => it.Name = "Oven");
            var removed = AddOrder("O0");
            var order = AddOrder("O1", 12.5);
            order.Dispatch(_mixer);
            order.Close(_mixer);
            AddOrder("O2").Dispatch(_mixer);

            var context = Start();
            var customer = Assert.Single(context.Customers);
            var loaded = context.Orders.Single(it => it.Number == "O1");
            Assert.Equal(("Bakery", "C1"), (customer.Name, customer.Number));
            Assert.Equal((OrderState.Closed, 12.5, 12.5), (loaded.State, loaded.PlannedQuantity, loaded.ActualQuantity));
            Assert.Same(customer, loaded.Customer);
            Assert.Same(Assert.Single(context.Materials), loaded.Material);
            Assert.Equal("Flour", loaded.Material.Name);
            // After Close no lot of the order keeps an equipment, so both reloaded names are null.
            Assert.Equal(new string[] { null, null }, loaded.Lots.Select(it => it.Equipment?.Name));
            var onMixer = context.Orders.Single(it => it.Number == "O2").Lots.Single().Equipment;
            Assert.Equal("Mixer", onMixer.Name);
            Assert.Contains(onMixer, context.Equipments);
            Assert.All(loaded.Lots, it => Assert.Same(loaded, it.Order));

            // The first context keeps saving after other contexts have started. Each new Start
            // reloads its changes from the shared folder.
            _customer.Orders.Remove(removed);
            Assert.Equal(new[] { "O1", "O2" }, Start().Orders.Select(it => it.Number));
            _customer.Name = "Bake house";
            Assert.Equal("Bake house", Start().Customers.Single().Name);
            _context.Equipments.Remove(oven);
            Assert.Equal(new[] { "Mixer" }, Start().Equipments.Select(it => it.Name));
        }

        [Fact]
        public void EquipmentLevelFollowsTheVariablesFile()
        {
            // With the defaults WarnLevel 20 and ExceptionLevel 10, a level of 15 lies in the warn
            // band (above 10, at most 20), so only the warn flag holds.
            Assert.Equal(15, _mixer.CurrentLevel);
            Assert.True(_mixer.IsWarnLevelReached);
            Assert.False(_mixer.IsExceptionLevelReached);

            var context = Start();
            var mixer = context.Equipments.Single();
            var announced = false;
            mixer.PropertyChanged += (s, e) => announced |= e.PropertyName == nameof(Equipment.CurrentLevel);
            File.WriteAllText(VariablesFile, "EQ_Mixer_LEVEL=5\nOTHER=1\n");
            // This polls for up to 10 seconds. Each pass pumps this thread's dispatcher by queuing
            // a Background item that ends the nested frame, so work queued at higher priority runs
            // first.
            for (var deadline = DateTime.Now.AddSeconds(10); !announced && DateTime.Now < deadline; Thread.Sleep(50))
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
            }

            Assert.True(announced);
            // A level of 5 is at or below ExceptionLevel 10, so only the exception flag holds.
            Assert.Equal(5, mixer.CurrentLevel);
            Assert.False(mixer.IsWarnLevelReached);
            Assert.True(mixer.IsExceptionLevelReached);
        }
    }
}
