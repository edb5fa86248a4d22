using DalroVel.Automation;

namespace DalroVel.Automation;

public enum RelayDeviceRole
{
    Sender,
    Receiver
}

/// <summary>
/// Stored by name. Unknown or renamed values read back as Red.
/// </summary>
public enum RelayChannel
{
    Red,
    Green,
    Blue
}

/// <summary>
/// Stored by name. Unknown or renamed values read back as Down.
/// </summary>
public enum RelayDirection
{
    Up,
    Right,
    Down,
    Left
}
