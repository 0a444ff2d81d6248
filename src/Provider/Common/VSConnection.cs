namespace IBM.Data.Tools.Provider.Common
{
    /// <summary>A connection of the provider layer.</summary>
    public class VSConnection
    {
    }
}
