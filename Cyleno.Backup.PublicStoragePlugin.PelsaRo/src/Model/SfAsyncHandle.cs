/*
 * Pairs the handle of a cluster async operation with caller state, such as a new clone's volume
 * ID, so the operation can be polled later.
 */
namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo.Model
{
    public sealed class SfAsyncHandle<T>
    {
        public SfAsyncHandle(long asyncHandle, T state)
        {
            Handle = asyncHandle;
            State = state;
        }

        public long Handle { get; }
        public T State { get; }
    }
}
