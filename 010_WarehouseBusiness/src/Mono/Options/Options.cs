/*
 * OptionAction is a delegate taking a key and a value. OptionValueType says whether an option
 * takes no value, an optional one or a required one.
 */
namespace Mono.Options
{
    public delegate void OptionAction<TKey, TValue>( TKey key, TValue value );

    public enum OptionValueType
    {
        None = 0,
        Optional = 1,
        Required = 2
    }
}
