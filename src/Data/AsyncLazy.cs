/*
 * Runs a factory once, on a thread-pool task, the first time the value is awaited or Start is
 * called. Every later await shares that same task and its result.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BarcodeScanner.Data
{

    public class AsyncLazy<T>
    {
        private readonly Lazy<Task<T>> instance;

        public AsyncLazy(Func<T> factory)
        {
            this.instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        public AsyncLazy(Func<Task<T>> factory)
        {
            this.instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        public TaskAwaiter<T> GetAwaiter()
        {
            return instance.Value.GetAwaiter();
        }

        public void Start()
        {
            _ = instance.Value;
        }
    }
}
