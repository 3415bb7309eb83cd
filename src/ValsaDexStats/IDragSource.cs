namespace ValsaDexStats
{
    /// <summary>
    /// Provides a common interface for objects that can be the source of a 
    /// drag interaction.
    /// </summary>
    /// <remarks>
    /// This interface is required by the <see cref="DragContainer"/> to remove
    /// items that have been dragged away.
    /// </remarks>
    /// <typeparam name="T">The type of item that has been dragged.</typeparam>
    public interface IDragSource<T> where T : class
    {
        /// <summary>
        /// Get the type of item.
        /// </summary>
        /// <returns>Item or <c>null</c> is no item of type T exists.</returns>
        T GetItem();

        /// <summary>
        /// How many of the current item exist.
        /// </summary>
        /// <returns>Number of items dragged.</returns>
        int GetNumber();

        /// <summary>
        /// Remove a number of items from the source.
        /// </summary>
        /// <remarks>
        /// Will never be called with a value larger than returned by 
        /// <see cref="GetNumber"/>. Does not have to check if destination 
        /// accepts the items.
        /// </remarks>
        /// <param name="number">Number of items to remove.</param>
        /// <param name="swap">Is this part of a swap operation?</param>
        void RemoveItems(int number, bool swap = false);
    }
}
