namespace garnoren
{
    /// <summary>
    /// Recovery from unexpected pop-ups and browser states; action only constructs it.
    /// </summary>
    public class recovery
    {
    }
}
