using System;
using System.Collections.Generic;
using Galvelin.Connect;
using Galvelin.Connect.Messenger;
using PostOfficeEnvironmentType = Galvelin.Connect.PostOfficeEnvironmentTypeEnum;

namespace VelriTia.BusinessLayer.Entities
{
    /// <summary>
    /// Contains static caching classes and methods related to post office environment.
    /// </summary>
    public static class PostOfficeEnvironment
    {
        /// <summary>
        /// One cache per thread: each thread builds its own dictionary on first access, so the lazy
        /// fill below needs no lock, but the work is repeated per thread.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, PostOfficeEnvironmentType> _allEnvironmentTypes;

        /// <summary>
        /// This static property returns the server name depending on whether the messenger is KSA version or not.
        /// </summary>
        public static string ServerName => GlobalSettings.IsKsaVersion ? "ABM Server" : "Post Office";

        /// <summary>
        /// This static property is used for caching all post-office environment types.
        /// </summary>
        public static Dictionary<string, PostOfficeEnvironmentType> AllEnvironmentTypes => _allEnvironmentTypes ?? (_allEnvironmentTypes = SetAllEnvironmentTypes());

        /// <summary>
        /// This static method caches all the available post-office types.
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, PostOfficeEnvironmentType> SetAllEnvironmentTypes()
        {
            // Add throws on a duplicate key, so two enum values mapping to the same string would
            // make the first access fail on every thread.
            var allEnvironmentTypes = new Dictionary<string, PostOfficeEnvironmentType>();
            foreach (PostOfficeEnvironmentType env in Enum.GetValues(typeof(PostOfficeEnvironmentType)))
                allEnvironmentTypes.Add(env.ToPostOfficeEnvironmentTypeAsString(), env);
            return allEnvironmentTypes;
        }

        /// <summary>
        /// This static method checks if the provided post-office type is custom test environment.
        /// </summary>
        /// <param name="postOfficeEnvironmentType"></param>
        /// <returns>True if the provided post-office type is custom test environment, false otherwise.</returns>
        public static bool IsCustomTestEnvironment(PostOfficeEnvironmentType postOfficeEnvironmentType)
        {
            // Only these three values count as custom test environments; other test types fall
            // through to false.
            switch (postOfficeEnvironmentType)
            {
                case PostOfficeEnvironmentType.MohCustomTest:
                case PostOfficeEnvironmentType.DhaCustomTest:
                case PostOfficeEnvironmentType.TawuniyaTest:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// This static method checks if the provided post-office type is galvelin test environment.
        /// </summary>
        /// <param name="postOfficeEnvironmentType"></param>
        /// <returns>True if the provided post-office type is Galvelin test environment, false otherwise.</returns>
        public static bool IsTestGalvelinEnvironment(PostOfficeEnvironmentType postOfficeEnvironmentType)
        {
            // A custom test type is never also reported as a Galvelin test type here.
            switch (postOfficeEnvironmentType)
            {
                case PostOfficeEnvironmentType.Test:
                case PostOfficeEnvironmentType.DhaTest:
                case PostOfficeEnvironmentType.BupaTest:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// This static method checks if the provided post-office type is Haad environment (including HAAD, MOH, and AlAin Medclaim).
        /// </summary>
        /// <param name="postOfficeEnvironmentType"></param>
        /// <returns>True if the provided post-office type is Haad environment, false otherwise.</returns>
        public static bool IsHaadEnvironment(PostOfficeEnvironmentType postOfficeEnvironmentType)
        {
            // Test and MohCustomTest count as Haad as well, which in turn keeps them out of
            // IsDhaEnvironment.
            switch (postOfficeEnvironmentType)
            {
                case PostOfficeEnvironmentType.Haad:
                case PostOfficeEnvironmentType.Moh:
                case PostOfficeEnvironmentType.AlAinMedClaim:
                case PostOfficeEnvironmentType.Jafza:
                case PostOfficeEnvironmentType.Test:
                case PostOfficeEnvironmentType.MohCustomTest:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// This static method checks if the provided post-office type is Shafafiya environment (including HAAD, MOH, and AlAin Medclaim).
        /// </summary>
        /// <param name="postOfficeEnvironmentType"></param>
        /// <returns>True if the provided post-office type is Shafafiya environment, false otherwise.</returns>
        public static bool IsShafafiyaEnvironment(PostOfficeEnvironmentType postOfficeEnvironmentType)
        {
            // Same as the Haad set but without the test types, so Test and MohCustomTest are Haad
            // but not Shafafiya.
            switch (postOfficeEnvironmentType)
            {
                case PostOfficeEnvironmentType.Haad:
                case PostOfficeEnvironmentType.Moh:
                case PostOfficeEnvironmentType.AlAinMedClaim:
                case PostOfficeEnvironmentType.Jafza:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// This static method checks if the provided post-office type is DHA environment .
        /// </summary>
        /// <param name="postOfficeEnvironmentType"></param>
        /// <returns>True if the provided post-office type is DHA environment, false otherwise.</returns>
        public static bool IsDhaEnvironment(PostOfficeEnvironmentType postOfficeEnvironmentType)
        {
            // DHA is everything else: any value outside the Haad and KSA sets, including values
            // added to the enum later, is treated as DHA.
            return !IsHaadEnvironment(postOfficeEnvironmentType) && !IsKsaEnvironment(postOfficeEnvironmentType);
        }

        /// <summary>
        /// This static method checks if the provided post-office type is KSA environment .
        /// </summary>
        /// <param name="postOfficeEnvironmentType"></param>
        /// <returns>True if the provided post-office type is KSA environment, false otherwise.</returns>
        public static bool IsKsaEnvironment(PostOfficeEnvironmentType postOfficeEnvironmentType)
        {
            // Both live and test KSA types are included, so TawuniyaTest is both KSA and a custom
            // test environment.
            return (postOfficeEnvironmentType == PostOfficeEnvironmentType.Tawuniya || postOfficeEnvironmentType == PostOfficeEnvironmentType.Bupa || postOfficeEnvironmentType == PostOfficeEnvironmentType.BupaTest || postOfficeEnvironmentType == PostOfficeEnvironmentType.TawuniyaTest);
        }
    }
}
