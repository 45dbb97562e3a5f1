using System;

/// <summary>
/// The server side names the same Win32 pipe wrappers.
/// </summary>
public class NamedPipeServerNative : NamedPipeClientNative
{
}

public enum PipeOpenMode : uint
{
    PIPE_ACCESS_DUPLEX = 0x00000003
}

[Flags]
public enum PipeMode : uint
{
    PIPE_WAIT = 0x00000000,
    PIPE_READMODE_MESSAGE = 0x00000002,
    PIPE_TYPE_MESSAGE = 0x00000004
}

public enum FileDesiredAccess : uint
{
}

public enum FileShareMode : uint
{
}

public enum FileCreationDisposition : uint
{
}
