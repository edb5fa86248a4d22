using DalroVel.Automation;

namespace DalroVel.Automation;

public enum RelayDeviceRole
{
    Sender,
    Receiver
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
