/*
 * Kinds of action, each with a fixed explicit number; Unknown is 0, so a default or unset value
 * reads as Unknown.
 */
namespace DataManagement
{
    public enum ActionType
    {
        Unknown = 0,
        TagObject = 1,
        HighlightObject = 2,
        HighlightEntry = 3,
        ReloadType = 4,
        ActiveDialog = 5,
        InactiveDialog = 6,
        LoadFamily = 7,
        CheckFamilyVersion = 8,
        DataToObjects = 9,
        IsolateObjects = 10,
        RunFamilyUpdaterCmd = 11
    }
}
