namespace Common.Models
{
    /// <summary>
    /// Base of the app's data transfer models.
    /// </summary>
    public class BaseModel
    {
    }
}
