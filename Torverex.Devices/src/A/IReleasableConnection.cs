namespace A
{
    /// <summary>
    /// A holder of a device connection that lets its current user go when the connection is lost.
    /// </summary>
    internal interface IReleasableConnection
    {
        /// <summary>
        /// Releases the connection from its current user.
        /// </summary>
        void ReleaseCurrentUser();
    }
}
