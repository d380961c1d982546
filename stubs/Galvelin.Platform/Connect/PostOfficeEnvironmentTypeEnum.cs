// Stand-in for the Galvelin.Connect post office environment types, which the login settings need.
using System;
using System.Collections.Generic;

namespace Galvelin.Connect
{
    public enum PostOfficeEnvironmentTypeEnum
    {
        Prod,
        DhaTest,
        DhaCustomTest,
        TestMembers,
        LiveMembers,
        SsdmTesting,
        SsdmStaging,
        Haad,
        Moh,
        AlAinMedClaim,
        Jafza,
        Test,
        MohCustomTest,
        ProdKsa,
        Tawuniya,
        TawuniyaTest,
        Bupa,
        BupaTest
    }

    public static class PostOfficeEnvironmentTypeEnumExtensions
    {
        private static readonly Dictionary<PostOfficeEnvironmentTypeEnum, string> Texts = new Dictionary<PostOfficeEnvironmentTypeEnum, string>
        {
            { PostOfficeEnvironmentTypeEnum.Prod, "DHPO Production" },
            { PostOfficeEnvironmentTypeEnum.DhaTest, "DHPO Test" },
            { PostOfficeEnvironmentTypeEnum.DhaCustomTest, "DHPO Custom Test" },
            { PostOfficeEnvironmentTypeEnum.TestMembers, "DHA Members Test" },
            { PostOfficeEnvironmentTypeEnum.LiveMembers, "DHA Members Live" },
            { PostOfficeEnvironmentTypeEnum.SsdmTesting, "SSDM Testing" },
            { PostOfficeEnvironmentTypeEnum.SsdmStaging, "SSDM Staging" },
            { PostOfficeEnvironmentTypeEnum.Haad, "Shafafiya HAAD" },
            { PostOfficeEnvironmentTypeEnum.Moh, "Shafafiya MOH" },
            { PostOfficeEnvironmentTypeEnum.AlAinMedClaim, "Shafafiya Al Ain MedClaim" },
            { PostOfficeEnvironmentTypeEnum.Jafza, "Shafafiya JAFZA" },
            { PostOfficeEnvironmentTypeEnum.Test, "Galvelin Test" },
            { PostOfficeEnvironmentTypeEnum.MohCustomTest, "MOH Custom Test" },
            { PostOfficeEnvironmentTypeEnum.ProdKsa, "KSA Production" },
            { PostOfficeEnvironmentTypeEnum.Tawuniya, "Tawuniya" },
            { PostOfficeEnvironmentTypeEnum.TawuniyaTest, "Tawuniya Test" },
            { PostOfficeEnvironmentTypeEnum.Bupa, "Bupa" },
            { PostOfficeEnvironmentTypeEnum.BupaTest, "Bupa Test" }
        };

        public static string ToPostOfficeEnvironmentTypeAsString(this PostOfficeEnvironmentTypeEnum type)
        {
            return Texts[type];
        }

        public static int GetOrderIndex(this PostOfficeEnvironmentTypeEnum type)
        {
            return (int)type;
        }
    }
}
