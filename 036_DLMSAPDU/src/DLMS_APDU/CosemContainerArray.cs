/*
 * A thin wrapper over a T array whose Length setter reallocates the array, dropping the old
 * contents. For reference types it fills every slot with new T(), so elements are non-null after
 * sizing, while value-type slots keep their defaults.
 */
namespace DLMS_APDU
{
    public class CosemContainerArray<T> where T : new()
    {
        public T[] arr;
        public int Length
        {
            // Reports 0 before Length was ever set; the indexer needs Length to be set first
            // because arr starts null.
            get { return arr != null ? arr.Length : 0; }
            set
            {
                arr = new T[value];
                if (!typeof(T).IsValueType)
                {
                    for (int i = 0; i < value; i++)
                        arr[i] = new T();
                }
            }
        }
        public T this[int i]
        {
            get
            {
                return arr[i];
            }
            set
            {
                arr[i] = value;
            }
        }
    }
}
