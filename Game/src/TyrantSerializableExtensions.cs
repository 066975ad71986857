/// <summary>
/// The typed file load the callers use on an instance, e.g. `settings = settings.Load(path)`: a new
/// object of the receiver's type read from the XML file, with PostLoadInit called.
/// </summary>
public static class TyrantSerializableExtensions
{
    public static T Load<T>(this T target, string path) where T : TyrantSerializable
    {
        return (T)target.LoadFromFile(path);
    }
}
