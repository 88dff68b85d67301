namespace AdmissionsPlus.Models.Databases
{
    /// <summary>
    /// A file on the server; the context leaves it out of the database.
    /// </summary>
    public class ServerFile
    {
    }
}
