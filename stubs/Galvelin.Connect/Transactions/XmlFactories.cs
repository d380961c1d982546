// Stand-in for the Galvelin.Connect transaction model: the XML readers (TransactionFactoryManager,
// XmlRepositoryFactory for DOH, DhaXmlRepositoryFactory, KsaXmlRepositoryFactory) and writers
// (XmlGeneratorFactory, DhaXmlGeneratorFactory, KsaXmlGeneratorFactory). A .zip file holds one XML
// entry and is read through it.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Galvelin.Connect.Transactions;

namespace Galvelin.Connect.Services
{
    /// <summary>
    /// Reads a transaction from a file's bytes.
    /// </summary>
    public abstract class TransactionFactoryManager
    {
        /// <summary>
        /// Reads the transaction in the content (XML, or a zip holding one XML entry). Fills
        /// TransactionFileName (the name of fileName), TransactionOriginalFileName (for a zip, the
        /// entry's name) and TransactionFileContent (the content as given). Returns null for
        /// empty content, a zip without entries, or XML whose root element names no transaction
        /// type; content that is not well-formed XML throws (an XmlException).
        /// </summary>
        public PostOfficeTransaction GetTransaction(byte[] content, string fileName)
        {
            if (content == null || content.Length == 0)
            {
                return null;
            }

            byte[] xmlContent = content;
            string entryName = null;
            if (ZipContent.IsZip(content))
            {
                xmlContent = ZipContent.ReadSingleEntry(content, out entryName);
                if (xmlContent == null)
                {
                    return null;
                }
            }

            XDocument document;
            using (var stream = new MemoryStream(xmlContent))
            {
                document = XDocument.Load(stream);
            }

            XElement root = document.Root;
            TransactionTypeEnum transactionType = root?.Name.LocalName.ToTransactionType() ?? TransactionTypeEnum.NULL;
            if (transactionType == TransactionTypeEnum.NULL)
            {
                return null;
            }

            PostOfficeTransaction transaction = CreateTransaction(transactionType, root);
            if (transaction == null)
            {
                return null;
            }

            transaction.TransactionFileName = GetFileName(fileName);
            transaction.TransactionOriginalFileName = entryName ?? transaction.TransactionFileName;
            transaction.TransactionFileContent = content;
            return transaction;
        }

        /// <summary>Creates the transaction object of the family for a root element.</summary>
        protected abstract PostOfficeTransaction CreateTransaction(TransactionTypeEnum transactionType, XElement root);

        /// <summary>The file name without folder; both '/' and '\' separate folders.</summary>
        internal static string GetFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            int separator = Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\'));
            return separator < 0 ? path : path.Substring(separator + 1);
        }
    }

    /// <summary>
    /// Zip reading for the readers: a zip holds one entry.
    /// </summary>
    internal static class ZipContent
    {
        public static bool IsZip(byte[] content)
            => content.Length >= 4 && content[0] == 0x50 && content[1] == 0x4B && content[2] == 0x03 && content[3] == 0x04;

        public static byte[] ReadSingleEntry(byte[] zip, out string entryName)
        {
            entryName = null;
            using (var archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
            {
                ZipArchiveEntry entry = archive.Entries.FirstOrDefault(e => !string.IsNullOrEmpty(e.Name));
                if (entry == null)
                {
                    return null;
                }

                entryName = entry.Name;
                using (Stream entryStream = entry.Open())
                using (var result = new MemoryStream())
                {
                    entryStream.CopyTo(result);
                    return result.ToArray();
                }
            }
        }
    }
}

namespace Galvelin.Connect.Services.Repositories.Xml
{
    /// <summary>
    /// The DOH (HAAD environments) reader: Claim.Submission gives a ClaimSubmissionTransaction,
    /// Person.Register a Haad.PersonRegisterTransaction, any other type a DohPostOfficeTransaction.
    /// </summary>
    public class XmlRepositoryFactory : TransactionFactoryManager
    {
        protected override PostOfficeTransaction CreateTransaction(TransactionTypeEnum transactionType, XElement root)
        {
            switch (transactionType)
            {
                case TransactionTypeEnum.ClaimSubmission:
                    return new ClaimSubmissionTransaction(root);
                case TransactionTypeEnum.PersonRegister:
                    return new Galvelin.Connect.Transactions.Haad.PersonRegisterTransaction(root);
                default:
                    return new DohPostOfficeTransaction(root);
            }
        }
    }
}

namespace Galvelin.Connect.Services.Dha.Repositories
{
    /// <summary>
    /// The DHA reader: Person.Register gives a Dha.Transactions.PersonRegisterTransaction,
    /// Member.Register a MemberRegisterTransaction, any other type a DhaPostOfficeTransaction.
    /// </summary>
    public class DhaXmlRepositoryFactory : Galvelin.Connect.Services.Repositories.Xml.XmlRepositoryFactory
    {
        protected override PostOfficeTransaction CreateTransaction(TransactionTypeEnum transactionType, XElement root)
        {
            switch (transactionType)
            {
                case TransactionTypeEnum.PersonRegister:
                    return new Galvelin.Connect.Dha.Transactions.PersonRegisterTransaction(root);
                case TransactionTypeEnum.MemberRegister:
                    return new Galvelin.Connect.Dha.Transactions.MemberRegisterTransaction(root);
                default:
                    return new Galvelin.Connect.Dha.Transactions.DhaPostOfficeTransaction(root);
            }
        }
    }
}

namespace Galvelin.Connect.Aladdin.Services.Xml.Repositories
{
    /// <summary>
    /// The KSA reader: every type gives a KsaPostOfficeTransaction.
    /// </summary>
    public class KsaXmlRepositoryFactory : Galvelin.Connect.Services.Repositories.Xml.XmlRepositoryFactory
    {
        protected override PostOfficeTransaction CreateTransaction(TransactionTypeEnum transactionType, XElement root)
        {
            return new Galvelin.Connect.Aladdin.Transactions.KsaPostOfficeTransaction(root);
        }
    }
}

namespace Galvelin.Connect.Services.Repositories.Xml.Generators
{
    /// <summary>
    /// The DOH writer (the base of the DHA and KSA writers; the three write the one XML shape).
    /// </summary>
    public class XmlGeneratorFactory
    {
        /// <summary>
        /// Writes the transaction: the file's Content is the XML (UTF-8), and its header values and
        /// name are the transaction's. The application name and the original transaction are not
        /// needed to write this shape.
        /// </summary>
        public virtual PostOfficeFile GetPostOfficeFile(PostOfficeTransaction transaction, string applicationName, PostOfficeTransaction originalTransaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            return new PostOfficeFile
            {
                FileName = transaction.TransactionFileName,
                SenderId = transaction.SenderId.Value,
                ReceiverId = transaction.ReceiverId.Value,
                TransactionDate = transaction.TransactionDate.Value ?? DateTime.MinValue,
                RecordCount = transaction.HeaderRecordCount.Value.GetValueOrDefault(),
                DispositionFlag = transaction.DispositionFlag.Value,
                PostOfficeTransaction = transaction,
                Content = transaction.ToXmlContent()
            };
        }
    }
}

namespace Galvelin.Connect.Services.Dha.Repositories.Xml.Generators
{
    /// <summary>
    /// The DHA writer.
    /// </summary>
    public class DhaXmlGeneratorFactory : Galvelin.Connect.Services.Repositories.Xml.Generators.XmlGeneratorFactory
    {
    }
}

namespace Galvelin.Connect.Aladdin.Services.Xml.Generators
{
    /// <summary>
    /// The KSA writer.
    /// </summary>
    public class KsaXmlGeneratorFactory : Galvelin.Connect.Services.Repositories.Xml.Generators.XmlGeneratorFactory
    {
    }
}
