public class lock_class : System.IDisposable
{
  private volatile bool locked;
  public lock_class()
  {
    locked = false;
  }
  private void DisposeManaged()
    {}
  private void DisposeUnmanaged()
    {}
  /// <summary>
  /// Both wait overloads lock this instance's monitor, so only one caller waits at a time. release
  /// is not synchronized, so it can clear the flag while a waiter sleeps.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
  public void waitForRelease(int millisecondsTimeout)
  {
    // A zero timeout becomes 1 so the loop still polls. The loop runs timeout+1 times at about 1
    // ms each, and the flag is set at the end either way.
    if (millisecondsTimeout == 0) {
        millisecondsTimeout = 1;
    }
    if (locked)
    {
      while(millisecondsTimeout >= 0)
      { // подстраховка
        millisecondsTimeout--;
        System.Threading.Thread.Sleep(1);
        if (!locked) {
            break;
        }
      }
    }
    locked = true;
  }
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
  public void waitForRelease()
  {
    // The counter starts below zero and only goes down, so this waits until release clears the
    // flag.
    int millisecondsTimeout = -1;
    if (locked)
    {
      while(millisecondsTimeout < 0)
      { // подстраховка
        millisecondsTimeout--;
        System.Threading.Thread.Sleep(1);
        if (!locked) {
            break;
        }
      }
    }
    locked = true;
  }
  public void release()
  {
    locked = false;
  }
  protected virtual void Dispose(bool disposing)
  {
    if (disposing)
      DisposeManaged();
    else
      DisposeUnmanaged();
  }
  public void Dispose()
  {
    Dispose(true);
    System.GC.SuppressFinalize(this);
  }
}
