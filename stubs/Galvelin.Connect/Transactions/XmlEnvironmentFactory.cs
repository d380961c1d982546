// Stand-in for the Galvelin.Connect transaction model: XmlEnvironmentFactory, which gives the XML
// reader and writer that match a transaction (by its family) or a post office environment.
using Galvelin.Connect.Aladdin.Services.Xml.Generators;
using Galvelin.Connect.Aladdin.Services.Xml.Repositories;
using Galvelin.Connect.Aladdin.Transactions;
using Galvelin.Connect.Dha.Transactions;
using Galvelin.Connect.Services.Dha.Repositories;
using Galvelin.Connect.Services.Dha.Repositories.Xml.Generators;
using Galvelin.Connect.Services.Repositories.Xml;
using Galvelin.Connect.Services.Repositories.Xml.Generators;
using Galvelin.Connect.Transactions;

namespace Galvelin.Connect.Services
{
    public class XmlEnvironmentFactory
    {
        /// <summary>The reader of the transaction's family (DOH, DHA or KSA).</summary>
        public XmlRepositoryFactory GetRepositoryFactory(PostOfficeTransaction transaction)
        {
            switch (transaction)
            {
                case KsaPostOfficeTransaction _:
                    return new KsaXmlRepositoryFactory();
                case DhaPostOfficeTransaction _:
                    return new DhaXmlRepositoryFactory();
                default:
                    return new XmlRepositoryFactory();
            }
        }

        /// <summary>The writer of the transaction's family (DOH, DHA or KSA).</summary>
        public XmlGeneratorFactory GetGeneratorFactory(PostOfficeTransaction transaction)
        {
            switch (transaction)
            {
                case KsaPostOfficeTransaction _:
                    return new KsaXmlGeneratorFactory();
                case DhaPostOfficeTransaction _:
                    return new DhaXmlGeneratorFactory();
                default:
                    return new XmlGeneratorFactory();
            }
        }

        /// <summary>
        /// The reader of an environment: DOH for the HAAD environments (Haad, Moh, AlAinMedClaim,
        /// Jafza, Test, MohCustomTest), KSA for Tawuniya, Bupa, BupaTest, TawuniyaTest, DHA otherwise.
        /// </summary>
        public XmlRepositoryFactory GetRepositoryFactory(PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType)
        {
            if (IsHaad(postOfficeEnvironmentType))
            {
                return new XmlRepositoryFactory();
            }

            return IsKsa(postOfficeEnvironmentType) ? new KsaXmlRepositoryFactory() : (XmlRepositoryFactory)new DhaXmlRepositoryFactory();
        }

        /// <summary>The writer of an environment (see GetRepositoryFactory).</summary>
        public XmlGeneratorFactory GetGeneratorFactory(PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType)
        {
            if (IsHaad(postOfficeEnvironmentType))
            {
                return new XmlGeneratorFactory();
            }

            return IsKsa(postOfficeEnvironmentType) ? new KsaXmlGeneratorFactory() : (XmlGeneratorFactory)new DhaXmlGeneratorFactory();
        }

        internal static bool IsHaad(PostOfficeEnvironmentTypeEnum environment)
        {
            switch (environment)
            {
                case PostOfficeEnvironmentTypeEnum.Haad:
                case PostOfficeEnvironmentTypeEnum.Moh:
                case PostOfficeEnvironmentTypeEnum.AlAinMedClaim:
                case PostOfficeEnvironmentTypeEnum.Jafza:
                case PostOfficeEnvironmentTypeEnum.Test:
                case PostOfficeEnvironmentTypeEnum.MohCustomTest:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>DHA is every environment that is neither HAAD nor KSA.</summary>
        internal static bool IsDha(PostOfficeEnvironmentTypeEnum environment) => !IsHaad(environment) && !IsKsa(environment);

        private static bool IsKsa(PostOfficeEnvironmentTypeEnum environment)
        {
            switch (environment)
            {
                case PostOfficeEnvironmentTypeEnum.Tawuniya:
                case PostOfficeEnvironmentTypeEnum.Bupa:
                case PostOfficeEnvironmentTypeEnum.BupaTest:
                case PostOfficeEnvironmentTypeEnum.TawuniyaTest:
                    return true;
                default:
                    return false;
            }
        }
    }
}
