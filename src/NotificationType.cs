/// <summary>
/// Lists the four severity levels a notification can carry.
/// </summary>
public enum NotificationType
{
    Success,
    Info,
    Warning,
    Error,
}
