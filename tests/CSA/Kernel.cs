using System;
using System.Collections.Generic;
using System.Text;
using Torleren.Platform.PSI;
using Torleren.Platform.Tasks;

namespace CSA.Tests
{
    /// <summary>
    /// Plays the native kernel: it starts the CSA module once per process, as the kernel does, with
    /// its own task queue and the local variables, and calls the module's entry points with ANSI
    /// strings and buffers.
    /// </summary>
    internal static unsafe class Kernel
    {
        private static readonly object _lock = new object();
        private static bool _started;

        public static void Start()
        {
            lock (_lock)
            {
                if (_started)
                    return;
                // The product's installer step makes the PSI client's counter category first.
                new Torleren.Platform.Instrumentation.PerfCounterInstaller().Install(new System.Collections.Hashtable());
                List<LocalTagDefinition> localTags = new List<LocalTagDefinition>();
                localTags.Add(new LocalTagDefinition(new TagReference("Level"), TypeDescriptor.Parse("Int16"), new List<TagProperty>()));
                localTags.Add(new LocalTagDefinition(new TagReference("Recipe"), TypeDescriptor.Parse("Double[4]"), new List<TagProperty>()));
                if (!Module1.CSAToPSI_Allocate(TaskManager.Default.CreateQueue("CSA"), TaskManager.Default, new DelayedEnqueueManager(), localTags))
                    throw new InvalidOperationException("CSA was started before");
                Module1.CSATagValueCache_Allocate();
                _started = true;
            }
        }

        public static sbyte[] Ansi(string text)
        {
            if (text == null)
                return null;
            byte[] bytes = Encoding.Default.GetBytes(text + "\0");
            return (sbyte[])(Array)bytes;
        }

        public static string Text(sbyte[] buffer)
        {
            int length = Array.IndexOf(buffer, (sbyte)0);
            return Encoding.Default.GetString((byte[])(Array)buffer, 0, length < 0 ? buffer.Length : length);
        }
    }
}
