/*
 * Callback signature for handlers that receive two strings, a title and a url.
 */
namespace AlvoLio.Delegates
{
    public delegate void LinkEventHandler(string title, string url);
}
