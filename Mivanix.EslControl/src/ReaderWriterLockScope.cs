/*
 * Wraps ReaderWriterLock acquisition in a disposable scope so a using block releases the reader or
 * writer lock it took; the overloads without a timeout wait indefinitely.
 */
using System;
using System.Threading;

namespace Mivanix.EslControl
{
    internal static class ReaderWriterLockScopeExtensions
    {
        public static ReaderWriterLockScope EnterReaderLock(this ReaderWriterLock rwLock) => rwLock.EnterReaderLock(Timeout.Infinite);

        public static ReaderWriterLockScope EnterWriterLock(this ReaderWriterLock rwLock) => rwLock.EnterWriterLock(Timeout.Infinite);

        public static ReaderWriterLockScope EnterReaderLock(this ReaderWriterLock rwLock, int millisecondsTimeout)
        {
            rwLock.AcquireReaderLock(millisecondsTimeout);
            // If this thread already holds the writer lock, AcquireReaderLock raises the writer
            // count instead, so the scope is marked as writer to release the matching lock.
            return new ReaderWriterLockScope(rwLock, rwLock.IsWriterLockHeld);
        }

        public static ReaderWriterLockScope EnterWriterLock(this ReaderWriterLock rwLock, int millisecondsTimeout)
        {
            rwLock.AcquireWriterLock(millisecondsTimeout);
            return new ReaderWriterLockScope(rwLock, true);
        }
    }

    internal readonly struct ReaderWriterLockScope : IDisposable
    {
        private readonly ReaderWriterLock _rwLock;
        private readonly bool _writer;

        public ReaderWriterLockScope(ReaderWriterLock rwLock, bool writer)
        {
            _rwLock = rwLock;
            _writer = writer;
        }

        public void Dispose()
        {
            // A default-constructed scope holds no lock, and disposing it does nothing.
            if (_rwLock is null) return;
            if (_writer) _rwLock.ReleaseWriterLock();
            else _rwLock.ReleaseReaderLock();
        }
    }
}
