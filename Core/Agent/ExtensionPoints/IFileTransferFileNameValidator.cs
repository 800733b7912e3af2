namespace AlveNix.Cag.Core.Agent.ExtensionPoints
{
    public interface IFileTransferFileNameValidator
    {
        bool ValidateFileName(string afname);

        /// <summary>
        /// A name that ValidateFileName accepts, made from the given one.
        /// </summary>
        string SuggestFileRename(string afname);
    }
}
