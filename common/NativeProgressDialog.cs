// The shell's progress dialog (IProgressDialog, CLSID_ProgressDialog) wrapped for the transfer windows; the COM object is created when shown.
using System;
using System.Runtime.InteropServices;

public class NativeProgressDialog
{
    [Flags]
    public enum PROGDLG : uint
    {
        Normal = 0x00000000,
        Modal = 0x00000001,
        AutoTime = 0x00000002,
        NoTime = 0x00000004,
        NoMinimize = 0x00000008,
        NoProgressBar = 0x00000010
    }

    private IProgressDialog dialog;
    private string title = string.Empty;
    private string cancelMessage = string.Empty;
    private string line1 = string.Empty;
    private string line2 = string.Empty;
    private uint value;
    private uint maximum = 100;

    public string Title
    {
        get { return title; }
        set { title = value; if (dialog != null) dialog.SetTitle(title); }
    }

    public string CancelMessage
    {
        get { return cancelMessage; }
        set { cancelMessage = value; if (dialog != null) dialog.SetCancelMsg(cancelMessage, IntPtr.Zero); }
    }

    public string Line1
    {
        get { return line1; }
        set { line1 = value; if (dialog != null) dialog.SetLine(1, line1, false, IntPtr.Zero); }
    }

    public string Line2
    {
        get { return line2; }
        set { line2 = value; if (dialog != null) dialog.SetLine(2, line2, false, IntPtr.Zero); }
    }

    public uint Value
    {
        get { return value; }
        set { this.value = value; if (dialog != null) dialog.SetProgress(this.value, maximum); }
    }

    public uint Maximum
    {
        get { return maximum; }
        set { maximum = value; if (dialog != null) dialog.SetProgress(this.value, maximum); }
    }

    public bool HasUserCancelled
    {
        get { return dialog != null && dialog.HasUserCancelled(); }
    }

    public void ShowDialog(params PROGDLG[] flags)
    {
        if (dialog == null)
            dialog = (IProgressDialog)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("F8383852-FCD3-11d1-A6B9-006097DF5BD4")));

        PROGDLG dwFlags = PROGDLG.Normal;
        foreach (PROGDLG flag in flags)
            dwFlags |= flag;

        dialog.SetTitle(title);
        dialog.SetCancelMsg(cancelMessage, IntPtr.Zero);
        dialog.SetLine(1, line1, false, IntPtr.Zero);
        dialog.SetLine(2, line2, false, IntPtr.Zero);
        dialog.StartProgressDialog(IntPtr.Zero, null, dwFlags, IntPtr.Zero);
        dialog.SetProgress(value, maximum);
    }

    public void CloseDialog()
    {
        if (dialog != null)
        {
            dialog.StopProgressDialog();
            Marshal.ReleaseComObject(dialog);
            dialog = null;
        }
    }

    [ComImport]
    [Guid("EBBC7C04-315E-11d2-B62F-006097DF5BD4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IProgressDialog
    {
        void StartProgressDialog(IntPtr hwndParent, [MarshalAs(UnmanagedType.IUnknown)] object punkEnableModless, PROGDLG dwFlags, IntPtr pvResevered);
        void StopProgressDialog();
        void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pwzTitle);
        void SetAnimation(IntPtr hInstAnimation, ushort idAnimation);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Bool)]
        bool HasUserCancelled();
        void SetProgress(uint dwCompleted, uint dwTotal);
        void SetProgress64(ulong ullCompleted, ulong ullTotal);
        void SetLine(uint dwLineNum, [MarshalAs(UnmanagedType.LPWStr)] string pwzString, [MarshalAs(UnmanagedType.Bool)] bool fCompactPath, IntPtr pvResevered);
        void SetCancelMsg([MarshalAs(UnmanagedType.LPWStr)] string pwzCancelMsg, IntPtr pvResevered);
        void Timer(uint dwTimerAction, IntPtr pvResevered);
    }
}
