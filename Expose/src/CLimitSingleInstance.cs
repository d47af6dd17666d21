/*
 * Creates a named Win32 mutex in the constructor and keeps the error code of that call, so
 * IsAnotherInstanceRunning can report whether another process had already created a mutex with the
 * same name. The mutex is created without initial ownership; Dispose closes the handle so the name
 * can be reused.
 */
using System;
using System.Runtime.InteropServices;

public class CLimitSingleInstance : IDisposable 
{
	private const UInt32 ERROR_ALREADY_EXISTS = 183;

	// Private member variables
	private UInt32 m_dwLastError;
	private unsafe void* m_hMutex;  // Handle to a named mutex object

	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern unsafe void* CreateMutexW(void* lpMutexAttributes, bool bInitialOwner, char* lpName);

	[DllImport("kernel32.dll", SetLastError = true)]
	private static extern unsafe bool CloseHandle(void* hObject);

	// Constructor
	public CLimitSingleInstance(String strMutexName)
	{
		IntPtr ptrMutexName = Marshal.StringToCoTaskMemAuto(strMutexName);
		unsafe
		{
			m_hMutex = CreateMutexW(null, false, (char*)ptrMutexName.ToPointer());
			// Read the error straight after CreateMutexW, before later calls can overwrite it;
			// when the name is already taken, CreateMutexW returns a handle to the existing mutex
			// and sets ERROR_ALREADY_EXISTS.
			m_dwLastError = (UInt32)Marshal.GetLastWin32Error();
		}
		Marshal.FreeCoTaskMem(ptrMutexName);
	}

	private unsafe void CloseMutex()
	{
		if (m_hMutex != null)
		{
			CloseHandle(m_hMutex);
			m_hMutex = null;
		}
	}

	private void ShutDownSingleInstance_InTheFirstInstance()
	{
		Dispose();
	}

	public bool IsAnotherInstanceRunning()
	{
		// True only for that one code; a successful fresh creation or any other failure reads as
		// false.
		return ERROR_ALREADY_EXISTS == m_dwLastError;
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Release the Mutex.
			unsafe
			{
				if (m_hMutex != null)
				{
					CloseHandle(m_hMutex);
					m_hMutex = null;
				}
			}
		}
		else
		{
			ShutDownSingleInstance_InTheFirstInstance();
		}
	}


	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
