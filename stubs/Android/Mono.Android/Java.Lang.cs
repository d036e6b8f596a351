// Stand-in for Java.Lang.Object (Mono.Android): the base of the Java-bound types and of the app's Java listeners.
namespace Java.Lang
{
    /// <summary>
    /// Empty here; Mono.Android's Object holds a Java handle and is IDisposable.
    /// </summary>
    public class Object
    {
    }
}
