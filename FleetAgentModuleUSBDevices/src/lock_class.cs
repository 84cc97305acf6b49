/// <summary>
/// A flag-based lock: waitForRelease sets the flag and release clears it.
/// </summary>
public class lock_class : System.IDisposable {

	volatile bool locked;

	public lock_class(){
		locked = false;
	}

	#region disposing
	bool _disposed = false;

	~lock_class() { this.Dispose(false); }

	private void dispose_managed() { }

	private void dispose_unmanaged() { }

	protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		bool disposing) {
		if (disposing)
			this.dispose_managed();
		else
			this.dispose_unmanaged();
	}

	public void Dispose() {
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}
	#endregion

	/// <summary>
	/// Synchronized, so only one caller per instance polls at a time. The loop sleeps 1 ms per
	/// step, roughly timeout+1 steps, and treats 0 as 1.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
	public void waitForRelease( int millisecondsTimeout){

		if (millisecondsTimeout == 0) millisecondsTimeout = 1;

		if (locked) {

			while (millisecondsTimeout >= 0){
				millisecondsTimeout -= 1;
				System.Threading.Thread.Sleep(1);
				if (!locked) break;

			}

		}

		// The flag is set whether it cleared or the timeout ran out.
		locked = true;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
	public void waitForRelease() {

		// Polls every millisecond until release clears the flag.
		int millisecondsTimeout = -1;

		if (locked) {

			while (millisecondsTimeout < 0) {
				millisecondsTimeout -= 1;
				System.Threading.Thread.Sleep(1);
				if (!locked) break;

			}

		}

		locked = true;
	}

	/// <summary>
	/// Not synchronized, because a waiter holds the instance monitor while it polls; release must
	/// be able to run meanwhile.
	/// </summary>
	public void release() {
		locked = false;
	}

}
