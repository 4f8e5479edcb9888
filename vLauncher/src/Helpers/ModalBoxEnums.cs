namespace vLauncher.Helpers;

/// <summary>
/// Yes shows only the cancellation button, No only the confirmation button, YesNo both.
/// </summary>
public enum ModalBoxButtons
{
    Yes,
    No,
    YesNo,
}

public enum ModalBoxType
{
    Info,
    Warning,
}

public enum ModalBoxResult
{
    None,
    Yes,
    No,
}
