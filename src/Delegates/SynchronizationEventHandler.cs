/*
 * Declares non-generic and generic callback types that each take one task argument.
 */
using AlvoLio.Drive;

using System.Runtime.InteropServices;


namespace AlvoLio.Delegates
{
    /// <summary>
    /// With [Optional], C# callers may invoke without an argument, which passes the parameter
    /// type's default value.
    /// </summary>
    public delegate void SynchronizationEventHandler
        ([Optional] SynchronizationTask taskItem);
    public delegate void SynchronizationEventHandler<T>
        ([Optional] TaskItem<T> taskItem);
}
