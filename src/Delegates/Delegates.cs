/*
 * Generic callback signature taking one value of any type T.
 */
using AlvoLio.Model;

namespace AlvoLio.Delegates
{
    public delegate void CustomEventHandler<T>(T value);
}
