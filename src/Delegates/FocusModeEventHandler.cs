/*
 * Callback signature for handlers that take no arguments and return nothing.
 */
namespace AlvoLio.Delegates
{
    public delegate void FocusModeEventHandler();
}
