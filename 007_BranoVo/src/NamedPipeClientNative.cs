using System;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Provides a set of P/Invoke method wrappers of the Win32 APIs for the stream pipe.
/// </summary>
[SuppressUnmanagedCodeSecurity]
public class NamedPipeClientNative
{
    /// The maximum number of instances.
    ///
    public const UInt32 PIPE_UNLIMITED_INSTANCES = 255;

    //// Operation success..
    //// 
    public const UInt64 ERROR_SUCCESS = 0;

    /// <summary>
    /// Win32 code 2, which CreateFile sets when no pipe of that name exists yet. WaitNamedPipe also
    /// fails at once in that case instead of waiting, so a client that sees this code has to retry
    /// the open itself after a pause.
    /// </summary>
    public const UInt64 ERROR_CANNOT_CONNECT_TO_PIPE = 2;

    /// <summary>
    /// Every instance of the pipe already has a client. The usual handling is WaitNamedPipe with a
    /// time-out, then a new CreateFile. Another client can take the freed instance in between, so
    /// the open can fail with this code again and needs to run in a loop.
    /// </summary>
    public const UInt64 ERROR_PIPE_BUSY = 231;

    /// No process on the other end of the named pipe.
    ///
    public const UInt64 ERROR_NO_DATA = 232;

    /// The pipe state is invalid.
    ///
    public const UInt64 ERROR_PIPE_NOT_CONNECTED = 233;

    /// There is more data available to read.
    ///
    public const UInt64 ERROR_MORE_DATA = 234;

    /// There is a process on other end of the named pipe.
    ///
    public const UInt64 ERROR_PIPE_CONNECTED = 535;

    /// <summary>
    /// The instance exists and is waiting for a client to open it. A call that needs a connected
    /// client can fail with this code until one arrives; the pipe itself has not failed.
    /// </summary>
    public const UInt64 ERROR_PIPE_LISTENING = 536;

    /// Wait forever.
    ///
    public const UInt32 NMPWAIT_WAIT_FOREVER = 0xffffffff;

    /// Do not wait.
    ///
    public const UInt32 NMPWAIT_NOWAIT = 0x00000001;

    /// Default wait time
    ///
    public const UInt32 NMPWAIT_USE_DEFAULT_WAIT = 0x00000000;

    /// Invalid handle.
    ///
    public const int INVALID_HANDLE_VALUE = -1;
	/// <summary>
	/// The GetLastError function retrieves the calling thread's last-error code value. The last-error code is maintained on a per-thread basis. Multiple threads do not overwrite each other's last-error code.
	/// </summary>
    /// <returns>
    /// If the function succeeds, the return value is the last-error code for the calling thread.
    /// If the function fails, the return value is zero.
    /// If there is no error, the return value is zero.
    /// </returns>
	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern uint GetLastError();

	/// <summary>
	/// Creates an instance of a named pipe and returns a handle for subsequent pipe operations.
	/// </summary>
	/// <param name="lpName">The unique pipe name.</param>
	/// <param name="dwOpenMode">The pipe open mode.</param>
	/// <param name="dwPipeMode">Thepipe- specific modes.</param>
	/// <param name="nMaxInstances">The maximum number of instances that can be created for this pipe.</param>
	/// <param name="nOutBufferSize">The number of bytes to reserve for the output buffer.</param>
	/// <param name="nInBufferSize">The number of bytes to reserve for the input buffer.</param>
	/// <param name="nDefaultTimeOut">The default time-out value, in milliseconds, if the WaitNamedPipe function specifies NMPWAIT_USE_DEFAULT_WAIT.</param>
	/// <param name="pipeSecurityAttributes">The security attributes of the named pipe.</param>
	[DllImport("kernel32.dll", SetLastError = true)]
    public static extern IntPtr CreateNamedPipe(
		  string lpName,
		  PipeOpenMode dwOpenMode,
		  PipeMode dwPipeMode,
		  uint nMaxInstances,
		  uint nOutBufferSize,
		  uint nInBufferSize,
		  uint nDefaultTimeOut,
          IntPtr pipeSecurityAttributes);

	/// <summary>
	/// The ConnectNamedPipe function enables a named pipe server process to wait for a client process to connect to an instance of a named pipe.
	/// </summary>
	/// <param name="hHandle">The pipe handle.</param>
	/// <param name="lpOverlapped">The overlap operation.</param>
	/// <returns>True if the method succeeds, otherwise false.</returns>		
	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern bool ConnectNamedPipe(
		IntPtr hHandle,
		IntPtr lpOverlapped);

	/// <summary>
	/// The WaitNamedPipe function waits until either a time-out interval elapses or an instance of the specified named pipe is available for connection.
	/// </summary>
	/// <param name="name">The pipe name.</param>
	/// <param name="timeout">The connection duration for time out.</param>
	/// <returns>True if the method succeeds, otherwise false.</returns>
	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern bool WaitNamedPipe(
		string name,
		int timeout);

	/// <summary>
	/// The SetNamedPipeHandleState function sets the read mode and the blocking mode of the specified named pipe.
	/// </summary>
	/// <param name="hHandle">The pipe handle.</param>
	/// <param name="lpMode">The new pipe mode.</param>
	/// <param name="lpMaxCollectionCount">The maximum number of bytes collected on the client computer before transmission to the server.</param>
	/// <param name="lpCollectDataTimeout">The maximum time, in milliseconds, that can pass before a remote named pipe transfers information over the network.</param>
	/// <returns></returns>
	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern bool SetNamedPipeHandleState(
		  IntPtr hHandle,
		  ref PipeMode lpMode,
		  IntPtr lpMaxCollectionCount,
		  IntPtr lpCollectDataTimeout);

	/// <summary>
	/// The CreateFile function creates or opens a file, file stream, directory, physical disk, volume, console buffer, tape drive, communications resource, mailslot, or named pipe. The function returns a handle that can be used to access the object.
	/// </summary>
	/// <param name="lpFileName">The name of the object to be created or opened.</param>
	/// <param name="dwDesiredAccess">The requested access to the object, which can be summarized as read, write, both or neither zero.</param>
	/// <param name="dwShareMode">The sharing mode of an object, which can be read, write, both, or none. An open object with a sharing mode of 0, prevents other processes from opening it until the original handle is closed.</param>
	/// <param name="fileSecurityAttributes">The security attributes of the named pipe.</param>
	/// <param name="dwCreationDisposition">An action to take on a file that exists or does not exist.</param>
	/// <param name="dwFlagsAndAttributes">The file attributes and flags.</param>
	/// <param name="hTemplateFile">A valid handle to a template file with the GENERIC_READ access right. The template file supplies extended attributes for the file.</param>
	/// <returns>If the function succeeds, the return value is an open handle to a specified file, device, named pipe, or mail slot.
	/// If the function fails, the return value is -1. The GetLastError function returns extended error information.
	/// </returns>
	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern IntPtr CreateFile(
		  string lpFileName,
		  FileDesiredAccess dwDesiredAccess,
		  FileShareMode dwShareMode,
		  IntPtr fileSecurityAttributes,
		  FileCreationDisposition dwCreationDisposition,
		  uint dwFlagsAndAttributes,
          uint hTemplateFile);

	/// <summary>
	/// The ReadFile function reads data from a file, starting at the position indicated by the file pointer. After the read operation has been completed, the file pointer is adjusted by the number of bytes actually read, unless the file handle is created with the overlapped attribute. 
	/// </summary>
	/// <param name="hHandle">A handle to the device.</param>
	/// <param name="lpBuffer">A pointer to the buffer that receives the data read from a file or device.</param>
	/// <param name="nNumberOfBytesToRead">The maximum number of bytes to be read.</param>
	/// <param name="lpNumberOfBytesRead">A variable that receives the number of bytes read with this function call.</param>
	/// <param name="lpOverlapped">The overlap operation.</param>
	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern bool ReadFile(
		  IntPtr hHandle,
		  byte[] lpBuffer,
		  uint nNumberOfBytesToRead,
		  out uint lpNumberOfBytesRead,
		  IntPtr lpOverlapped);

	/// <summary>
	/// The WriteFile function writes data to a file and is designed for both 
	/// synchronous and asynchronous operation. The function starts writing 
	/// data to the file at the position indicated by the file pointer. After 
	/// the write operation has been completed, the file pointer is adjusted 
	/// by the number of bytes actually written, except when the file is 
	/// opened with FILE_FLAG_OVERLAPPED. If the file handle was created for 
	/// overlapped input and output (I/O), the application must adjust the 
	/// position of the file pointer after the write is finished.
    /// When a synchronous write operation reaches the end of a file, WriteFile
    /// returns TRUE and the number of bytes written is zero.
    /// When a write operation attempts to write past the point where a named 
    /// pipe's connecting client process closed the connection, WriteFile 
    /// returns FALSE and GetLastError returns ERROR_NO_DATA.
	/// </summary>
	/// <param name="hHandle">A handle to the device.</param>
	/// <param name="lpBuffer">A pointer to the buffer that receives the data read from a file or device.</param>
	/// <param name="nNumberOfBytesToWrite">The number of bytes to be Written.</param>
	/// <param name="lpNumberOfBytesWritten">A variable that receives the number of bytes written with this function call.</param>
	/// <param name="lpOverlapped">The overlap operation.</param>
	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern bool WriteFile(
		  IntPtr hHandle,
		  byte[] lpBuffer,
		  uint nNumberOfBytesToWrite,
		  out uint lpNumberOfBytesWritten,
		  IntPtr lpOverlapped);

	/// <summary>
	/// The CloseHandle function closes an open object handle.
	/// </summary>
	/// <param name="hHandle"> A valid handle
	/// returned by a previous call to the CreateFile, CreateNamedPipe, CreateMailslot or DuplicateHandle functions.</param>
	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern bool CloseHandle(IntPtr hHandle);

	/// <summary>
	/// The FlushFileBuffers function clears the buffers for the specified file 
	/// and copies all buffered data for an associated handle by calling 
	/// a device driver.
    /// This function is useful for ensuring data integrity, but due to the 
	/// inherently low performance of the call it should not be used by 
	/// applications.
	/// </summary>
	/// <param name="hHandle">A valid handle returned by a previous call to the CreateFile function. The file handle must have the GENERIC_WRITE access right.</param>
	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern bool FlushFileBuffers(IntPtr hHandle);

	/// <summary>
	/// The DisconnectNamedPipe function disconnects the server end of a named 
	/// pipe instance from a client process
	/// </summary>
	/// <param name="hHandle">A handle returned by a previous call to the CreateNamedPipe function.</param>		
	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern bool DisconnectNamedPipe(IntPtr hHandle);
}
