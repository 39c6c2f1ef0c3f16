/*
 * Equipment business object with a name, a size, and warning and exception thresholds for a fill
 * level. The current level is not stored on the object. It is read from the OPC data service cache
 * of the injected context, under a variable name built from the equipment's name. Assigning the
 * context subscribes to the service's DataChanged event. After that, updates to this equipment's
 * variable raise notifications for the level and both threshold flags. Changing any threshold also
 * re-announces the flags, because the flags are computed and have no setters of their own.
 */
using System;
using System.Linq;
using Zalsabex.BusinessCore;
using Zalsabex.BusinessCore.Validation;
using Zalsabex.BusinessCore.Validation.Exceptions;
using Zalsabex.Crud;
using Zalsabex.Samples.ManufacturingExecutionSystem.Backend.Context;
using Zalsabex.Samples.ManufacturingExecutionSystem.Backend.Opc;
using Zalsabex.Stasy;
using Zalsabex.Stasy.SyncProvider;

namespace Zalsabex.Samples.ManufacturingExecutionSystem.Backend.DomainModel
{
    public class Equipment : BusinessObjectBase<Equipment>
    {
        #region Fields
        [IncludeInSerialization]
        internal Guid _id = Guid.NewGuid();
        [IncludeInSerialization]
        internal string _name = string.Empty;
        [IncludeInSerialization]
        internal double _size = 100;
        [IncludeInSerialization]
        internal double _warnLevel = 20;
        [IncludeInSerialization]
        internal double _exceptionLevel = 10;
        #endregion

        #region Constructor
        public Equipment()
        {
            AddRule(new ValidationRule(new ValidationException("Please fill in a name."), ValidateNameRequired));
            // Uniqueness is checked on Name.
            AddRule(new ValidationRule(new ValidationException("An equipment with this number already exists."), ValidateNameUnique));
        }

        #endregion
        #region Properties

        [BusinessContext]
        ApplicationContext Context
        {
            get => _context;
            set
            {
                _context = value;
                // Level change notifications start only from this point, so an equipment whose
                // context was never injected never reports live level changes.
                _context.OpcDataService.DataChanged += OpcDataService_DataChanged;
            }
        }
        ApplicationContext _context;

        /// <summary>
        /// Gibt die Id der Maschine zurück.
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
        public double Size
        {
            get => _size;
            set
            {
                _size = value;
                SendPropertyChanged(nameof(Size));
                SendPropertyChanged(nameof(IsWarnLevelReached));
                SendPropertyChanged(nameof(IsExceptionLevelReached));
                Validate();
            }
        }

        [CrudPropertyConfiguration]
        public double WarnLevel
        {
            get => _warnLevel;
            set
            {
                _warnLevel = value;
                SendPropertyChanged(nameof(WarnLevel));
                // The two flags depend on WarnLevel, so listeners learn that they may have changed
                // only through these extra notifications.
                SendPropertyChanged(nameof(IsWarnLevelReached));
                SendPropertyChanged(nameof(IsExceptionLevelReached));
                Validate();
            }
        }

        [CrudPropertyConfiguration]
        public double ExceptionLevel
        {
            get => _exceptionLevel;
            set
            {
                _exceptionLevel = value;
                SendPropertyChanged(nameof(ExceptionLevel));
                SendPropertyChanged(nameof(IsWarnLevelReached));
                SendPropertyChanged(nameof(IsExceptionLevelReached));
                Validate();
            }
        }

        /// <summary>
        /// The two bands never overlap. With the defaults 20 and 10, a level of 15 sets only the
        /// warning flag, and a level of 10 or lower sets only the exception flag.
        /// </summary>
        public bool IsWarnLevelReached => CurrentLevel <= WarnLevel && CurrentLevel > ExceptionLevel;

        public bool IsExceptionLevelReached => CurrentLevel <= ExceptionLevel;

        [CrudPropertyConfiguration(IsEnabledInEdit = false, IsEnabledInNew = false)]
        public double CurrentLevel
        {
            get
            {
                // The cache is searched by key, and FirstOrDefault yields null when this equipment
                // has no entry yet.
                var result =
                    Context.OpcDataService.Cache.Where(it => it.Key == OpcNameCurrentLevel)
                        .Select(it => it.Value)
                        .FirstOrDefault();
                    
                if (result == null)
                {
                    return 0;
                }

                // Parsing uses the current culture. A missing entry and an unparsable one both
                // read as 0, and with the default thresholds that already counts as the exception
                // level.
                if (double.TryParse(result, out var number))
                {
                    return number;
                }

                return 0;
            }
        }

        #endregion
        #region Overrides

        public override string Descriptor => Name;

        #endregion
        #region Validation Functions

        private bool ValidateNameRequired() => ValidateStringNotEmpty(Name);

        private bool ValidateNameUnique() => !Context.Equipments.Where(it => it.ID != ID).Where(it => it.Name == Name).Any();

        #endregion
        #region Opc

        /// <summary>
        /// For example, an equipment named "Mixer" tracks "EQ_Mixer_LEVEL", so renaming the
        /// equipment changes which variable is followed.
        /// </summary>
        string OpcNameCurrentLevel => $"EQ_{Name}_LEVEL";

        void OpcDataService_DataChanged(object sender, OpcDataChangedEventArgs e)
        {
            // Updates for other equipments' variables are ignored.
            if (e.VariableName != OpcNameCurrentLevel)
            {
                return;
            }

            // The event's value is not used here, because the CurrentLevel getter reads the level
            // again from the cache.
            SendPropertyChanged(nameof(CurrentLevel));
            SendPropertyChanged(nameof(IsWarnLevelReached));
            SendPropertyChanged(nameof(IsExceptionLevelReached));
        }

        #endregion
    }
}
