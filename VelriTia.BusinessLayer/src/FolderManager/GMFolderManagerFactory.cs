namespace VelriTia.BusinessLayer.FolderManager
{
    /// <summary>
    /// This factory class returns the custom folder manager. 
    /// </summary>
    internal class GMFolderManagerFactory
    {
        /// <summary>
        /// Returns the correct folder manager.
        /// </summary>
        /// <returns></returns>
        public static GMFolderManager GetCustomFolderManager()
        {
            // A new manager on every call; callers get no shared instance.
            return new GMFolderManager();
        }
    }
}
