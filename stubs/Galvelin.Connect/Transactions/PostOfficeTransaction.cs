// Stand-in for the Galvelin.Connect transaction model: PostOfficeTransaction (a transaction file
// read into objects: the root element names the type, a Header holds SenderID, ReceiverID,
// TransactionDate, RecordCount and DispositionFlag, every other child of the root is one record)
// and TransactionRootObject, the common base of the records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Galvelin.Common.Primitives;

namespace Galvelin.Connect.Transactions
{
    public abstract class PostOfficeTransaction : TransactionObjectBase
    {
        public const string HEADER_ELEMENT_NAME = "Header";

        protected PostOfficeTransaction(XElement root) : base(root)
        {
        }

        /// <summary>The type named by the root element; its source is the root element name.</summary>
        public Sourceable<string, TransactionTypeEnum> TransactionType
            => new Sourceable<string, TransactionTypeEnum>(Element.Name.LocalName, Element.Name.LocalName.ToTransactionType());

        /// <summary>Header/SenderID.</summary>
        public Sourceable<string, string> SenderId
        {
            get => XmlFields.GetString(GetHeader(false), "SenderID");
            set => XmlFields.SetString(GetHeader(true), "SenderID", value);
        }

        /// <summary>Header/ReceiverID.</summary>
        public Sourceable<string, string> ReceiverId
        {
            get => XmlFields.GetString(GetHeader(false), "ReceiverID");
            set => XmlFields.SetString(GetHeader(true), "ReceiverID", value);
        }

        /// <summary>Header/TransactionDate, written as dd/MM/yyyy HH:mm.</summary>
        public Sourceable<string, DateTime?> TransactionDate
        {
            get => XmlFields.GetDateTime(GetHeader(false), "TransactionDate");
            set => XmlFields.SetDateTime(GetHeader(true), "TransactionDate", value);
        }

        /// <summary>Header/RecordCount (the count the header states, not the records' count).</summary>
        public Sourceable<string, int?> HeaderRecordCount
        {
            get => XmlFields.GetInt(GetHeader(false), "RecordCount");
            set => XmlFields.SetInt(GetHeader(true), "RecordCount", value);
        }

        /// <summary>Header/DispositionFlag.</summary>
        public Sourceable<string, DispositionFlagEnum> DispositionFlag
        {
            get
            {
                string text = XmlFields.GetText(GetHeader(false), "DispositionFlag");
                return new Sourceable<string, DispositionFlagEnum>(text, text.ToDispositionFlag());
            }
            set => XmlFields.SetText(GetHeader(true), "DispositionFlag", value.Source ?? value.Value.ToDispositionFlagAsString());
        }

        /// <summary>Name of the file the transaction was read from (without folder).</summary>
        public string TransactionFileName { get; set; }

        /// <summary>Name of the XML file: for a zip, its entry's name; otherwise the file name.</summary>
        public string TransactionOriginalFileName { get; set; }

        /// <summary>The bytes the transaction was read from (for a zip, the zip).</summary>
        public byte[] TransactionFileContent { get; set; }

        /// <summary>The records, whatever the family.</summary>
        public abstract IEnumerable<TransactionRootObject> Records { get; }

        /// <summary>Adds a copy of a record of the same family.</summary>
        public abstract void AddRecord(TransactionRootObject record);

        /// <summary>Removes a record of this transaction.</summary>
        public abstract bool RemoveRecord(TransactionRootObject record);

        /// <summary>
        /// The XML of the transaction: the root element with its header and other nodes as read
        /// (or changed), the records in place of the records read.
        /// </summary>
        public byte[] ToXmlContent()
        {
            var root = new XElement(Element.Name, Element.Attributes());
            bool recordsPlaced = false;
            foreach (XNode node in Element.Nodes())
            {
                if (node is XElement element && IsRecordElement(element))
                {
                    if (!recordsPlaced)
                    {
                        AddRecordElements(root);
                        recordsPlaced = true;
                    }

                    continue;
                }

                root.Add(node);
            }

            if (!recordsPlaced)
            {
                AddRecordElements(root);
            }

            var document = new XDocument(new XDeclaration("1.0", "utf-8", null), root);
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
            using (var stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    document.Save(writer);
                }

                return stream.ToArray();
            }
        }

        private void AddRecordElements(XElement root)
        {
            foreach (TransactionRootObject record in Records)
            {
                root.Add(new XElement(record.Element));
            }
        }

        internal static bool IsRecordElement(XElement element) => element.Name.LocalName != HEADER_ELEMENT_NAME;

        private XElement GetHeader(bool create)
        {
            XElement header = XmlFields.Child(Element, HEADER_ELEMENT_NAME);
            if (header == null)
            {
                header = new XElement(Element.Name.Namespace + HEADER_ELEMENT_NAME);
                if (create)
                {
                    Element.AddFirst(header);
                }
            }

            return header;
        }
    }

    /// <summary>
    /// A transaction whose records are of one class.
    /// </summary>
    public abstract class PostOfficeTransaction<TRootObject> : PostOfficeTransaction where TRootObject : TransactionRootObject
    {
        private readonly Func<XElement, TRootObject> _createRootObject;

        protected PostOfficeTransaction(XElement root, Func<XElement, TRootObject> createRootObject) : base(root)
        {
            _createRootObject = createRootObject;
            RootObjects = root.Elements().Where(IsRecordElement).Select(createRootObject).ToList();
        }

        /// <summary>The records; removing one here removes it from the written XML.</summary>
        public IList<TRootObject> RootObjects { get; }

        /// <summary>Adds a copy of the record (its element is copied).</summary>
        public void AddRootObject(TRootObject rootObject)
        {
            RootObjects.Add(_createRootObject(new XElement(rootObject.Element)));
        }

        public override IEnumerable<TransactionRootObject> Records => RootObjects;

        public override void AddRecord(TransactionRootObject record)
        {
            RootObjects.Add(_createRootObject(new XElement(record.Element)));
        }

        public override bool RemoveRecord(TransactionRootObject record)
        {
            return record is TRootObject rootObject && RootObjects.Remove(rootObject);
        }
    }

    /// <summary>
    /// A record of a transaction (Claim, Person, Authorization, ...).
    /// </summary>
    public abstract class TransactionRootObject : TransactionObjectBase
    {
        protected TransactionRootObject(XElement element) : base(element)
        {
        }

        /// <summary>ID.</summary>
        public Sourceable<string, string> Id
        {
            get => GetString("ID");
            set => SetString("ID", value);
        }

        /// <summary>ProviderID.</summary>
        public Sourceable<string, string> ProviderId
        {
            get => GetString("ProviderID");
            set => SetString("ProviderID", value);
        }

        /// <summary>PayerID.</summary>
        public Sourceable<string, string> PayerId
        {
            get => GetString("PayerID");
            set => SetString("PayerID", value);
        }

        /// <summary>Net.</summary>
        public Sourceable<string, decimal?> Net
        {
            get => GetDecimal("Net");
            set => SetDecimal("Net", value);
        }
    }
}
