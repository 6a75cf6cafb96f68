namespace FamilyExporter
{
    /// <summary>
    /// What an export takes and how it is written; the name is also written into Export_start.xml
    /// as UpdateModelType. With any method but No_Chunks a file holds at most 500 objects.
    /// </summary>
    public enum ExportMethodType
    {
        No_Chunks,
        View_3D,
        All_model_object,
        Selected_Elements,
        Types_Of_Selected_Elements
    }
}
