/*
 * Wraps two file-system calls. Copy creates the destination folder when it is missing and
 * overwrites an existing destination. Empty names are logged and skipped, and I/O errors are
 * logged and rethrown.
 */
using System;
using System.IO;
using Galvelin.Common.Templates;
using Galvelin.Connectivity.Core.Base;
using log4net.Core;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml.Providers
{
    public class FileProvider : IFileProvider
    {
        public void Copy(string originFileName, string destinationFileName)
        {
            if (originFileName.IsNullOrEmpty() || destinationFileName.IsNullOrEmpty())
            {
                $"It is not possible to copy {originFileName} to {destinationFileName}".ToLog(Level.Warn);
                return;
            }

            try
            {
                var directory = Path.GetDirectoryName(destinationFileName);
                // A bare file name such as "a.settings" has an empty directory part, so no folder
                // is created and the copy resolves against the current directory.
                if (!directory.IsNullOrEmpty())
                {
                    Directory.CreateDirectory(directory);
                }
                // The true argument lets the copy overwrite an existing destination file.
                System.IO.File.Copy(originFileName, destinationFileName, true);
            }
            catch (Exception e)
            {
                $"Unexpected error when copy {originFileName} to {destinationFileName}. Stack: {e}".ToLog(Level.Error);
                throw;
            }
        }

        public bool Exists(string fileName)
        {
            return System.IO.File.Exists(fileName);
        }
    }
}
