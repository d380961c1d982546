// Stand-in for the Galvelin.Connect transaction model: PostOfficeFile, a transaction file as the
// post office lists it (header values) with its content; the XML generators return one.
using System;

namespace Galvelin.Connect
{
    public class PostOfficeFile
    {
        /// <summary>File id on the post office.</summary>
        public string Id { get; set; }

        /// <summary>File name (without folder).</summary>
        public string FileName { get; set; }

        public string SenderId { get; set; }

        public string ReceiverId { get; set; }

        public DateTime TransactionDate { get; set; }

        public int RecordCount { get; set; }

        public DispositionFlagEnum DispositionFlag { get; set; }

        /// <summary>The transaction read from or written to Content.</summary>
        public Galvelin.Connect.Transactions.PostOfficeTransaction PostOfficeTransaction { get; set; }

        /// <summary>The file's bytes (for a generated file: the XML).</summary>
        public byte[] Content { get; set; }
    }
}
