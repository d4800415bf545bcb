// Stand-in for Unity.Collections (NativeArray, Allocator) and Unity.Jobs (JobHandle): a managed array and a handle
// for work that has already run when it was scheduled.
namespace Unity.Collections
{
    public enum Allocator { Persistent }

    public struct NativeArray<T> where T : struct
    {
        T[] items;

        public NativeArray(int length, Allocator allocator) => items = new T[length];

        public bool IsCreated => items != null;
        public int Length => items?.Length ?? 0;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public void Dispose() => items = null;
    }
}

namespace Unity.Jobs
{
    public struct JobHandle
    {
        public void Complete() { }
    }
}
