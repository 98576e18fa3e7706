namespace Dravovex.DataProcess
{
    public enum MRUEntityType
    {
        FILE_TYPE,
        FOLDER_TYPE,
        URL_TYPE,
        Video,
        AllGardavanRecord,
        MRUEntityTypeGromit
    }
}
