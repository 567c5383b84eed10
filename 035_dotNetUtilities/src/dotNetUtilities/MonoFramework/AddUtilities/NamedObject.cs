/*
 * Pairs a value with a display name. ToString returns Name, so formatting or listing the object
 * shows the name, or null when none is set.
 */
namespace Add.Utilities
{
    public class NamedObject<T>
    {
        public T Value;
        public string Name;

        public NamedObject()
        {

        }

        public NamedObject(T value, string name)
        {
            Value = value;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
