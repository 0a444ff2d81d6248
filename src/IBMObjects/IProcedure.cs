namespace IBM.Data.Tools.IBMObjects
{
    /// <summary>The kind of server object a procedures folder holds.</summary>
    public interface IProcedure
    {
    }
}
