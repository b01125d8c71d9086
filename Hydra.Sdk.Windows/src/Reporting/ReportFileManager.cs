/*
 * Keeps a JSON list of report messages in an "events" file under the SDK path, so reporting events
 * stay on disk until they are sent. Saving an unsent event and deleting sent ones both reread the
 * whole file into the shared reportingEvents list, change it, and write the full list back under
 * one static lock. The constructor must create the directory and an empty file first, because
 * writes open the file with FileMode.Truncate, which fails on a missing file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using Hydra.Sdk.Windows.Logger;
using Hydra.Sdk.Windows.Misc;
using Hydra.Sdk.Windows.Reporting.Comparer;
using Hydra.Sdk.Windows.Reporting.Events;
using Hydra.Sdk.Windows.Reporting.Model;

namespace Hydra.Sdk.Windows.Reporting
{
    public sealed class ReportFileManager : IReportFileManager
    {
        /// <summary>
        /// Type information is not emitted, so the file holds plain JSON arrays of message objects
        /// without type hints.
        /// </summary>
        readonly DataContractJsonSerializer fileSerializer = new DataContractJsonSerializer(typeof(List<ReportMessage>),
            new DataContractJsonSerializerSettings
            {
                EmitTypeInformation = System.Runtime.Serialization.EmitTypeInformation.Never
            });

        private readonly string reportFilePath;

        private readonly string reportPath = SdkFilePath.Get;

        /// <summary>
        /// Static so that all instances in the process share it; C# locks are reentrant, which lets
        /// SaveEventsToFile and ReadEventsFromFile lock again while their caller already holds it.
        /// </summary>
        private static readonly object FileLock = new object();

        private List<ReportMessage> reportingEvents = new List<ReportMessage>();

        public ReportFileManager()
        {
            reportFilePath = Path.Combine(reportPath, "events");

            InitializeDirectory();
        }

        /// <summary>
        /// Rereads the file before returning, so the result reflects writes from other instances;
        /// the field itself is returned, not a copy.
        /// </summary>
        public List<ReportMessage> GetEventsFromFile()
        {
            ReadEventsFromFile();
            return reportingEvents;
        }

        public void SaveUnsentEvent(ReportingEvent reportingEvent)
        {
            // The event is stamped with local time and marked unsent before it is appended.
            ReportMessage reportMessage = new ReportMessage
            {
                ReportingEvent = reportingEvent,
                IsSent = false,
                ReportingEventDate = DateTime.Now
            };

            SerializeToFile(reportMessage);
        }

        public void DeleteSentEventsFromFile(List<ReportMessage> reportMessages)
        {
            if (!reportMessages.Any())
            {
                return;
            }

            lock (FileLock)
            {
                ReadEventsFromFile();
                // Messages in the file that the comparer matches to any passed-in message are
                // dropped, and only the rest are rewritten.
                List<ReportMessage> remainingReportMessages =
                    reportingEvents.Except(reportMessages, new ReportMessageComparer()).ToList();

                SaveEventsToFile(remainingReportMessages);
            }
        }

        /// <summary>
        /// The file is read back before appending so events written by other instances are not
        /// lost. The read and the write are under one lock.
        /// </summary>
        private void SerializeToFile(ReportMessage connectionReportingEvent)
        {
            lock (FileLock)
            {
                ReadEventsFromFile();
                reportingEvents.Add(connectionReportingEvent);

                SaveEventsToFile(reportingEvents);
            }
        }

        private void SaveEventsToFile(List<ReportMessage> events)
        {
            try
            {
                lock (FileLock)
                {
                    // The list is serialised to memory first, so the file is truncated only after
                    // serialisation has succeeded.
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        fileSerializer.WriteObject(memoryStream, events);
                        byte[] bytes = memoryStream.ToArray();

                        using (FileStream fileStream = new FileStream(reportFilePath, FileMode.Truncate,
                            FileAccess.Write, FileShare.ReadWrite))
                        {
                            fileStream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                HydraLogger.Error("Exception during save Events to file.", exception);
            }
        }

        private void ReadEventsFromFile()
        {
            try
            {
                using (FileStream fileStream = new FileStream(reportFilePath, FileMode.OpenOrCreate, FileAccess.Read,
                    FileShare.ReadWrite))
                {
                    // The whole file is read into a buffer sized by its length; an empty file
                    // returns early and leaves the current list as it was.
                    byte[] bytes = new byte[fileStream.Length];
                    fileStream.Read(bytes, 0, bytes.Length);

                    if (bytes.Length == 0)
                    {
                        return;
                    }

                    using (MemoryStream memoryStream = new MemoryStream(bytes)
                        {Position = 0})
                    {
                        lock (FileLock)
                        {
                            reportingEvents =
                                fileSerializer.ReadObject(memoryStream) as List<ReportMessage>;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Read failures, including malformed JSON, are logged and swallowed, and
                // reportingEvents keeps its previous value.
                HydraLogger.Error("Exception during read Events from file.", exception);
            }
        }

        private void InitializeDirectory()
        {
            DirectoryInfo directoryInfo = Directory.CreateDirectory(reportPath);

            // A directory that is a reparse point, such as a junction or symbolic link, is removed
            // and created again as a real directory, so the events file is not written through a
            // link.
            if ((directoryInfo.Attributes & FileAttributes.ReparsePoint) != 0)
            {
                directoryInfo.Delete();
                Directory.CreateDirectory(reportPath);
            }

            if (!new FileInfo(reportFilePath).Exists)
            {
                // The handle is disposed at once, so later FileStream opens on the new file do not
                // conflict with it.
                using (File.Create(reportFilePath))
                {
                }
            }
        }
    }
}
