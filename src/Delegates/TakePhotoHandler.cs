/*
 * Declares a callback type that receives a destination string.
 */
namespace AlvoLio.Delegates
{
    public delegate void TakePhotoHandler(string destination);
}
