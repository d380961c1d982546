namespace VelriTia.BusinessLayer.PostUpload
{
    /// <summary>
    /// This factory constructs and returns the correct Post Upload Manager.
    /// </summary>
    class GMPostUploadFactory
    {
        /// <summary>
        /// Returns the appropriate  Post Upload Manager.
        /// </summary>
        /// <returns></returns>
        public static IPostUploadManager GetPostUploadManager()
        {
            // Always builds a new default manager per call; no other implementation is chosen.
            return new GMPostUploadDefaultManager();
        }
    }
}
