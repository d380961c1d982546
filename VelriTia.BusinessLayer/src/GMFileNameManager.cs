using System;
using System.Collections.Generic;
using System.IO;

using Galvelin.Common.Services;

namespace VelriTia.BusinessLayer
{
    /// <summary>
    /// Handles file names.
    /// </summary>
    public class GMFileNameManager
    {
        /// <summary>
        /// Maps each requested file name to the counter to try next, so repeated requests for one
        /// name skip suffixes already handed out.
        /// </summary>
        private Dictionary<string, int> m_fileNameCounters = new Dictionary<string, int>();

        /// <summary>
        /// Gets correct file name.
        /// File location is taken into account.
        /// Existing files are not overwritten.
        /// </summary>
        /// <param name="strFileName">File name.</param>
        /// <returns>Available file name.</returns>
        public string GetCorrectFileName(string strFileName)
        {
            try
            {
                int nCounter;
                // A name not seen before starts at 1, and 1 adds no suffix, so the plain name is
                // tried first.
                if (!m_fileNameCounters.TryGetValue(strFileName, out nCounter))
                {
                    nCounter = 1;
                }

                string strCorrectFileName = strFileName;
                // Both arguments are passed by ref: the name comes back as a free path and the
                // counter comes back one past the suffix used.
                GetCorrectFileName(ref strCorrectFileName, ref nCounter);
                
                if (m_fileNameCounters.ContainsKey(strFileName))
                {
                    // The stored counter is one past the last suffix, so the next call for this
                    // name starts after it and does not re-check lower suffixes.
                    m_fileNameCounters[strFileName] = nCounter;
                }
                else
                {
                    m_fileNameCounters.Add(strFileName, nCounter);
                }
                
                return strCorrectFileName;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Gets correct file name.
        /// File location is taken into account.
        /// Existing files are not overwritten.
        /// </summary>
        /// <param name="strFileName">File name; receives the available file name.</param>
        /// <param name="nFileCounter">File counter; receives the next counter value.</param>
        public void GetCorrectFileName(ref string strFileName, ref int nFileCounter)
        {
            try
            {
                // If specified file name is available and not handed out yet (counter 1)
                // then return this file name; the counter moves on past it.
                if (nFileCounter == 1 && !File.Exists(strFileName))
                {
                    nFileCounter++;
                    return;
                }

                // Get the folder name for the file.
                string strFolderName = Path.GetDirectoryName(strFileName);
                // Get file name without trailing extension.
                string strFileNameWithOutExtension = Path.GetFileNameWithoutExtension(strFileName);
                // Get extension of the file.
                string strFileExtension = Path.GetExtension(strFileName);

                // Until file name is not available we have to compose new one, starting at the
                // counter, so names handed out before are skipped.
                // Append (nFileCounter) to make it available.
                // For example myfile (2).ext, myfile (3).ext, etc.
                do
                {
                    // With counter 1 the candidate is the original name again, so the first
                    // numbered name is " (2)". For example, if "a.txt" exists, the loop tries
                    // "a.txt" at 1 and then "a (2).txt" at 2.
                    string strFileSuffix = "";
                    if (nFileCounter > 1)
                        strFileSuffix = string.Format(" ({0})", nFileCounter);

                    string strNewFileName = string.Format("{0}{1}{2}", strFileNameWithOutExtension, strFileSuffix, strFileExtension);
                    // A name without a folder stays in the current folder.
                    strFileName = Path.Combine(strFolderName, strNewFileName);

                    // The counter is raised after every candidate, including the one that turns
                    // out to be free.
                    nFileCounter++;
                }
                while (File.Exists(strFileName));
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                throw ex;
            }
        }
    }
}
