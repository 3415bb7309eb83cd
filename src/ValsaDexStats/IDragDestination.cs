namespace ValsaDexStats
{
    /// <summary>
    /// An interface for objects that can receive drag interactions via the 
    /// drag and drop system. Only classes that select <T> can have the item
    /// dropped on it.
    /// </summary>
    /// <remarks>
    /// This interface is required by the <see cref="DragContainer"/> to test
    /// for dropping.
    /// </remarks>
    public interface IDragDestination<T> where T : class
    {
        /// <summary>
        /// How many of the given item can be added to the destination?
        /// </summary>
        /// <param name="item">Item to be added.</param>
        /// <returns>
        /// The number of this item that can be added. If no items can be 
        /// added, should return 0.
        /// </returns>
        int MaxAcceptable(T item);

        /// <summary>
        /// Add the given amount of items to the destination.
        /// </summary>
        /// <param name="item">Item to add.</param>
        /// <param name="number">
        /// How many items to add. Will never be more than the value returned
        /// by <see cref="MaxAcceptable"/>.
        /// </param>
        void AddItems(T item, int number);
    }
}
