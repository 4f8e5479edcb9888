namespace vLauncher.Extensions;

public static class ObjectExtensions
{
    /// <summary>
    /// Copies every public readable and writable property of source onto target, in declaration
    /// order.
    /// </summary>
    public static void CopyProperties<T>(this T source, T target)
    {
        foreach (var property in typeof(T).GetProperties().Where(property => property.CanRead && property.CanWrite))
            property.SetValue(target, property.GetValue(source));
    }
}
