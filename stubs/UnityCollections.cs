// Stand-in for the Unity.Collections and Unity.Jobs packages: a NativeArray over a managed buffer
// and a job that runs when its handle is completed; only the members that ModManagement calls.
using System;

namespace Unity.Collections
{
    public enum Allocator { Temp, TempJob, Persistent }
    public enum NativeArrayOptions { UninitializedMemory, ClearMemory }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class WriteOnlyAttribute : Attribute
    {
    }

    /// <summary>Copies share one buffer, and a sub-array is a view of it.</summary>
    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] _buffer;
        private int _start;

        public NativeArray(T[] array, Allocator allocator)
        {
            _buffer = (T[])array.Clone();
            _start = 0;
            Length = array.Length;
        }

        /// <summary>
        /// The options argument is ignored and the buffer is always zeroed, whereas Unity leaves
        /// UninitializedMemory contents undefined.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            _buffer = new T[length];
            _start = 0;
            Length = length;
        }

        public int Length { get; private set; }

        public T this[int index]
        {
            get => _buffer[Offset(index)];
            set => _buffer[Offset(index)] = value;
        }

        private int Offset(int index)
        {
            if (index < 0 || index >= Length) throw new IndexOutOfRangeException($"Index {index} is out of range of '{Length}' Length.");
            return _start + index;
        }

        public NativeArray<T> GetSubArray(int start, int length)
        {
            return new NativeArray<T> { _buffer = _buffer, _start = _start + start, Length = length };
        }

        public T[] ToArray()
        {
            return new ArraySegment<T>(_buffer, _start, Length).ToArray();
        }

        public void Dispose()
        {
            _buffer = null;
        }
    }
}

namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    public struct JobHandle
    {
        internal Action execute;

        public void Complete()
        {
            execute?.Invoke();
            execute = null;
        }
    }

    public static class IJobExtensions
    {
        /// <summary>
        /// Unity may run a scheduled job on a worker thread before Complete; this stub runs it
        /// synchronously, and only inside Complete.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData) where T : struct, IJob
        {
            return new JobHandle { execute = jobData.Execute };
        }
    }
}
