/*
 * Gives each thread its own lazily created Random, seeded from the tick count and thread id so
 * threads created at the same tick get different seeds.
 */
using System;
using System.Threading;

namespace SELMELIN.Utilities
{
    public static class ThreadSafeRandom
    {
        [ThreadStatic]
        private static Random Local;

        public static Random ThisThreadsRandom
        {
            get { return Local ?? (Local = new Random(unchecked(Environment.TickCount * 31 + Thread.CurrentThread.ManagedThreadId))); }
        }
    }
}
