/*
 * An exception for storage failures that carries only a message.
 */
using System;

namespace Galvelin.Connectivity.Settings.Storage.Exceptions
{
    public class StorageException : Exception
    {
        public StorageException(string message) : base(message)
        {
        }
    }
}
