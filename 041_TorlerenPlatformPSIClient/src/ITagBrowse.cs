/*
 * Declares a browse cursor over tag records: Open starts it, First, Next and Prev move it and
 * return tasks, while GetField returns one field's value synchronously through an out parameter.
 */
namespace Torleren.Platform.PSI.Client
{
    using Torleren.Platform.Tasks;

    public interface ITagBrowse
    {
        event TagBrowseEventHandler Disconnected;

        event TagBrowseEventHandler Connected;

        int RecordCount { get; }

        Task<TagBrowseOpenInputData, TagBrowseError> Open(TagBrowseOpenInputData inputArg);

        Task<TagBrowseError> Close();

        Task<TagBrowseError> First();

        Task<TagBrowseError> Next();

        Task<TagBrowseError> Prev();

        TagBrowseError GetField(TagBrowseFieldId fieldName, out IPSIValue fieldValue);
    }
}
