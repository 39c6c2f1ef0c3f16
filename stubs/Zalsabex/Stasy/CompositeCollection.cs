// Stands in for the maker's Zalsabex.Stasy library.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zalsabex.Stasy
{
    interface ICompositeCollection
    {
        void AddLoaded(object entity);
    }

    public class CompositeCollectionEventArgs<T> : EventArgs
    {
        public CompositeCollectionEventArgs(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }

    /// <summary>
    /// The entities that an owner holds; a handler of <see cref="BeforeAdd"/> or <see cref="BeforeRemove"/> that throws stops the change.
    /// </summary>
    public class CompositeCollection<T> : IEnumerable<T>, ICompositeCollection
    {
        readonly List<T> _items = new List<T>();

        public event EventHandler<CompositeCollectionEventArgs<T>> BeforeAdd;

        public event EventHandler<CompositeCollectionEventArgs<T>> BeforeRemove;

        public event EventHandler Changed;

        public void Add(T entity)
        {
            BeforeAdd?.Invoke(this, new CompositeCollectionEventArgs<T>(entity));
            _items.Add(entity);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Remove(T entity)
        {
            BeforeRemove?.Invoke(this, new CompositeCollectionEventArgs<T>(entity));
            if (_items.Remove(entity))
                Changed?.Invoke(this, EventArgs.Empty);
        }

        void ICompositeCollection.AddLoaded(object entity) => _items.Add((T)entity);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
