namespace IBM.Data.Tools.Debugger.Tools
{
    /// <summary>A name the cache (VSCache.Model) does not know.</summary>
    public class VSCacheException : System.Exception
    {
        public VSCacheException(string name) : base(name) { }
    }
}
