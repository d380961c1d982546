/*
 * Defines four exception types for the XML settings file storage. Each one only passes its message
 * to Exception, so callers can tell the failure cases apart by type alone.
 */
using System;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml.Exceptions
{
    public class SettingsFileNotFoundException : Exception
    {
        public SettingsFileNotFoundException(string message) : base(message)
        {
        }
    }

    public class NewerXmlStorageVersionException : Exception
    {
        public NewerXmlStorageVersionException(string message) : base(message)
        {
        }
    }

    public class PatchXmlStorageException : Exception
    {
        public PatchXmlStorageException(string message) : base(message)
        {
        }
    }

    public class CopyXmlStorageException : Exception
    {
        public CopyXmlStorageException(string message) : base(message)
        {
        }
    }
}
