namespace BRAVERO
{
    /// <summary>
    /// Interface used to get the application version
    /// </summary>
    public interface IJXCApplicationVersion
    {
        /// <summary>
        /// Return the application version
        /// </summary>
        /// <returns></returns>
        string GetApplicationVersion();
    }
}
