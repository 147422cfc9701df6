/// <summary>
/// Gives T one shared instance, created by the static field initializer and read through Instance.
/// </summary>
public class SingletonBehaviour<T> where T : SingletonBehaviour<T>, new()
{
    public static T Instance {
        get { return instance; }
    }
    protected static T instance = new T();
}
