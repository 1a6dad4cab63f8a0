/*
 * Wraps an action as an IDisposable that runs it on disposal.
 */
using System;
using System.Threading;

namespace Squirrel {
  static class Disposable {
    public static IDisposable Create(Action action) {
      return new AnonDisposable(action);
    }

    class AnonDisposable : IDisposable {
      static readonly Action dummyBlock = () => {};
      Action block;

      public AnonDisposable(Action b)
      {
        block = b;
      }

      public void Dispose()
      {
        // Swapping in a no-op atomically means repeated or concurrent disposals run the action
        // once at most.
        Interlocked.Exchange(ref block, dummyBlock)();
      }
    }
  }
}
