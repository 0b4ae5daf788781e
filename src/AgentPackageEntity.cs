/*
 * Describes one command queued for an agent, keyed by agent id as PartitionKey and command id as
 * RowKey, with its status, timing and package details. The full constructor fills what is needed
 * to send a command and puts the delivery state at its starting values; the other properties keep
 * their defaults until set. PreHashed builds a text form of the key, arguments and command that
 * sits alongside Signature.
 */
using System;
using System.Text;

namespace AlphaControlAgent
{
    public class AgentPackageEntity : TableEntity
    {
        public AgentPackageEntity()
        {
        }

        public AgentPackageEntity(string agentId, string commandId, string command,
            string packageName, string packageExecutableCommandArgs,
            string commandArgs, string commandResult, string commandError,
            DateTime dateAdded, int lifetimeSeconds, string specialInfo, bool fromGUI)
        {
            PartitionKey = agentId;
            RowKey = commandId;

            Command = command;
            Args = commandArgs;
            Result = commandResult;
            Error = commandError;
            ErrorFromAgentItself = false;

            // Status holds the enum name as text, not its number, so renaming a CommandStatus
            // member changes the stored value.
            Status = CommandStatus.NeedsToBeSent.ToString();
            DateAdded = dateAdded;
            // Expiry counts from dateAdded, not from now: dateAdded 10:00:00 with lifetimeSeconds
            // 300 gives 10:05:00, and a negative lifetime puts it earlier.
            ExpirationDate = dateAdded.AddSeconds(lifetimeSeconds);
            // Unlike DateAdded, this takes the current UTC time whatever dateAdded was passed.
            DateRequested = DateTime.UtcNow;
            AgentAcknowledgedReceipt = false;
            LifetimeSeconds = lifetimeSeconds;
            SpecialInfo = specialInfo;
            PackageName = packageName;
            PackageExecutableParameters = packageExecutableCommandArgs;
            FromGUI = fromGUI;
        }

        public string Command { get; set; }
        public string Args { get; set; }
        public string PackageName { get; set; }
        public string PackageExecutableParameters { get; set; }
        public string Result { get; set; }
        public string Error { get; set; }
        public bool ErrorFromAgentItself { get; set; }
        public string Status { get; set; }

        public DateTime DateAdded { get; set; }
        public DateTime ExpirationDate { get; set; }
        public DateTime DateRequested { get; set; }
        public bool AgentAcknowledgedReceipt { get; set; }
        public int LifetimeSeconds { get; set; }
        public bool FromGUI { get; set; }
        public string SpecialInfo { get; set; }

        public string DotNet45PackageVersion { get; set; }
        public string DotNet45DownloadUrl { get; set; }

        public string ChecksumWin { get; set; }
        public bool ShouldEnqueue { get; set; }
        public int? WaitForProcessExitTimeoutSeconds { get; set; }
        public int? SleepBeforeNextCommandSeconds { get; set; }
        public int? QueueTTLHours { get; set; }

        public string Signature { get; set; }
        /// <summary>
        /// Appends in the fixed order RowKey, Args, Command with no separator, and a null part adds
        /// nothing, so RowKey "r1", null Args and Command "run" give "r1run".
        /// </summary>
        public string PreHashed => new StringBuilder(this.RowKey).Append(this.Args).Append(this.Command).ToString();

        public enum CommandStatus
        {
            NeedsToBeSent = 0,
            PendingSend = 1,
            WaitingForResult = 2,
            EndedSuccessfully = 3,
            EndedWithError = 4,
            ErrorRetry = 5
        }
    }
}
