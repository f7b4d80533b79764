/*
 * Callback signature for handlers that receive a single FolderViewModel.
 */
using AlvoLio.Entity;
using AlvoLio.Model;

namespace AlvoLio.Delegates
{
    public delegate void FolderEventHandler(FolderViewModel folderModel);
}
