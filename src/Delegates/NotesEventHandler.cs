/*
 * Declares a callback type that receives a list of note view models.
 */
using AlvoLio.Model;
using System.Collections.Generic;


namespace AlvoLio.Delegates
{
    public delegate void NotesEventHandler(List<NoteViewModel> list);
}
