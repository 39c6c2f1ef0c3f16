// Stands in for the maker's Zalsabex.Crud library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Crud
{
    /// <summary>
    /// Keeps the types that the CRUD display shows, with their operations.
    /// </summary>
    public class CrudManager
    {
        public List<CrudRegistration> Registrations { get; } = new List<CrudRegistration>();

        public CrudTypeConfiguration<T> RegisterType<T>(Func<IEnumerable<T>> items)
        {
            var registration = new CrudRegistration(typeof(T), parent => items());
            Registrations.Add(registration);
            return new CrudTypeConfiguration<T>(registration);
        }
    }

    /// <summary>
    /// A registered type in the untyped form that the CRUD display reads; the parent is null for a root type.
    /// </summary>
    public class CrudRegistration
    {
        internal CrudRegistration(Type type, Func<object, IEnumerable> items)
        {
            Type = type;
            Items = items;
        }

        public Type Type { get; }

        public Func<object, IEnumerable> Items { get; }

        public Func<object> Create { get; internal set; }

        public Action<object, object> Add { get; internal set; }

        public Action<object> CancelAdd { get; internal set; }

        public Action<object, object> Remove { get; internal set; }

        public Func<object, object> Edit { get; internal set; }

        public Action<object> Commit { get; internal set; }

        public Action<object> CancelEdit { get; internal set; }

        public List<KeyValuePair<string, Action<object>>> CustomOperations { get; } = new List<KeyValuePair<string, Action<object>>>();

        public CrudRegistration Child { get; internal set; }
    }

    public abstract class CrudConfiguration<T>
    {
        internal CrudConfiguration(CrudRegistration registration)
        {
            Registration = registration;
        }

        internal CrudRegistration Registration { get; }

        internal void DefineAdd(Action<object, T> add, Func<T> create, Action<T> cancel)
        {
            Registration.Add = (parent, item) => add(parent, (T)item);
            Registration.Create = () => create();
            Registration.CancelAdd = item => cancel((T)item);
        }

        internal void DefineRemove(Action<object, T> remove) => Registration.Remove = (parent, item) => remove(parent, (T)item);

        internal void DefineEdit(Func<T, T> edit, Action<T> commit, Action<T> cancel)
        {
            Registration.Edit = item => edit((T)item);
            Registration.Commit = item => commit((T)item);
            Registration.CancelEdit = item => cancel((T)item);
        }
    }

    public class CrudTypeConfiguration<T> : CrudConfiguration<T>
    {
        internal CrudTypeConfiguration(CrudRegistration registration) : base(registration)
        {
        }

        public CrudTypeConfiguration<T> DefineAddOperation(Action<T> add, Func<T> create, Action<T> cancel)
        {
            DefineAdd((parent, item) => add(item), create, cancel);
            return this;
        }

        public CrudTypeConfiguration<T> DefineRemoveOperation(Action<T> remove)
        {
            DefineRemove((parent, item) => remove(item));
            return this;
        }

        public CrudTypeConfiguration<T> DefineEditOperation(Func<T, T> edit, Action<T> commit, Action<T> cancel)
        {
            DefineEdit(edit, commit, cancel);
            return this;
        }

        /// <summary>
        /// Registers the items of the parent's property that holds <typeparamref name="TChild"/> items.
        /// </summary>
        public CrudChildTypeConfiguration<T, TChild> RegisterChildType<TChild>()
        {
            var property = typeof(T).GetProperties().First(it => typeof(IEnumerable<TChild>).IsAssignableFrom(it.PropertyType));
            Registration.Child = new CrudRegistration(typeof(TChild), parent => (IEnumerable)property.GetValue(parent));
            return new CrudChildTypeConfiguration<T, TChild>(Registration.Child);
        }
    }

    public class CrudChildTypeConfiguration<TParent, T> : CrudConfiguration<T>
    {
        internal CrudChildTypeConfiguration(CrudRegistration registration) : base(registration)
        {
        }

        public CrudChildTypeConfiguration<TParent, T> DefineAddOperation(Action<TParent, T> add, Func<T> create, Action<T> cancel)
        {
            DefineAdd((parent, item) => add((TParent)parent, item), create, cancel);
            return this;
        }

        public CrudChildTypeConfiguration<TParent, T> DefineRemoveOperation(Action<TParent, T> remove)
        {
            DefineRemove((parent, item) => remove((TParent)parent, item));
            return this;
        }

        public CrudChildTypeConfiguration<TParent, T> DefineEditOperation(Func<T, T> edit, Action<T> commit, Action<T> cancel)
        {
            DefineEdit(edit, commit, cancel);
            return this;
        }

        public CrudChildTypeConfiguration<TParent, T> DefineCustomOperation(Action<T> operation, string name)
        {
            Registration.CustomOperations.Add(new KeyValuePair<string, Action<object>>(name, item => operation((T)item)));
            return this;
        }
    }
}
