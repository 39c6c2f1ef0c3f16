// Stands in for the maker's Zalsabex.Stasy library.
namespace Zalsabex.Stasy
{
    interface IEntityReference
    {
        object Value { get; set; }
    }

    /// <summary>
    /// The master whose composite collection holds the entity; set by Stasy only.
    /// </summary>
    public class MasterRef<T> : IEntityReference where T : class
    {
        public T Value { get; private set; }

        object IEntityReference.Value { get => Value; set => Value = (T)value; }
    }

    /// <summary>
    /// A link to an entity that the linking one does not own.
    /// </summary>
    public class AggregateLink<T> : IEntityReference where T : class
    {
        public T Value { get; set; }

        object IEntityReference.Value { get => Value; set => Value = (T)value; }
    }
}
