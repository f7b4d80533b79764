/*
 * Callback signature for handlers that receive a single NoteViewModel.
 */
using AlvoLio.Entity;
using AlvoLio.Model;

namespace AlvoLio.Delegates
{
    public delegate void NoteEventHandler(NoteViewModel noteModel);
}
