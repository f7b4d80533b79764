/*
 * Callback signature for handlers that receive one response string.
 */
namespace AlvoLio.Delegates
{
    public delegate void ActivationEventHandler(string response);
}
