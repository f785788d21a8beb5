/*
 * Plain result holders: InstallerResult carries success and a user message, CommandResult an exit
 * code and merged output.
 */
namespace JalroFen
{
    internal sealed class InstallerResult
    {
        public bool Success;
        public string Message;
        public static InstallerResult Ok() { return new InstallerResult { Success = true, Message = "Success" }; }
        public static InstallerResult Fail(string value) { return new InstallerResult { Success = false, Message = value }; }
    }

    internal sealed class CommandResult
    {
        /// <summary>
        /// -2 means the process timed out.
        /// </summary>
        public int ExitCode;
        public string Output;
    }
}
