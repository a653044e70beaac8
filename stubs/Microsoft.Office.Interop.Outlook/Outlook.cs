// Stands in for Outlook's interop types (Microsoft.Office.Interop.Outlook), which NuGet does not serve: Outlook is a host program.
// Only the members that the reminders tab calls; a build for a machine with Outlook references Outlook's own interop assembly instead.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderTasks
    }

    public enum OlItemType
    {
        olTaskItem
    }

    public enum OlTaskStatus
    {
        olTaskNotStarted,
        olTaskInProgress,
        olTaskComplete,
        olTaskWaiting,
        olTaskDeferred
    }

    public interface Application
    {
        NameSpace Session { get; }
    }

    public interface NameSpace
    {
        MAPIFolder GetDefaultFolder(OlDefaultFolders folderType);
    }

    public interface MAPIFolder
    {
        Items Items { get; }
    }

    public interface Items
    {
        object Add(object type);
    }

    public interface TaskItem
    {
        string Subject { get; set; }
        string Owner { get; set; }
        int PercentComplete { get; set; }
        OlTaskStatus Status { get; set; }
        DateTime StartDate { get; set; }
        DateTime DueDate { get; set; }
        string SchedulePlusPriority { get; set; }
        void Save();
    }
}
