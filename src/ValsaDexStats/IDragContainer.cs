namespace ValsaDexStats
{
    /// <summary>
    /// Both ends of a drag: an object that items can be dragged from and dropped on.
    /// </summary>
    /// <typeparam name="T">The type of item that is dragged.</typeparam>
    public interface IDragContainer<T> : IDragDestination<T>, IDragSource<T> where T : class
    {
    }
}
